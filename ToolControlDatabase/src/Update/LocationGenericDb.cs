using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for LocationGenerics. A generic is deactivated by setting its Types to
    /// Deactivated; generics are never deleted.
    /// </summary>
    public class LocationGenericDb : IDbUpdater<WcfLocationGeneric>, IDbUpdaterBulk<WcfLocationGeneric>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public LocationGenericDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfLocationGeneric generic)
        {
            generic.Id = Insert(mDbConnection, "LocationGenerics", mUseDbIdentity, "ID", generic.Id,
                V("Name", SqlDbType.NVarChar, generic.Name ?? string.Empty),
                V("Types", SqlDbType.Int, (int)generic.Types));
        }

        public void Add(List<WcfLocationGeneric> generics)
        {
            var db = new LocationGenericDb(mDbConnection, false);
            generics.ForEach(db.Add);
        }

        public void Update(WcfLocationGeneric generic)
        {
            DbRowHelper.Update(mDbConnection, "LocationGenerics", V("ID", SqlDbType.Int, generic.Id),
                V("Name", SqlDbType.NVarChar, generic.Name ?? string.Empty),
                V("Types", SqlDbType.Int, (int)generic.Types));
        }

        public WcfLocationGeneric GetById(int id)
        {
            return new WcfLocationGenericGetter(mDbConnection).GetByPrimaryKey(id);
        }

        /// <summary>
        /// The id of the generic with the name, or -1.
        /// </summary>
        public int GetIdByName(string name)
        {
            object id = Scalar(mDbConnection, "SELECT ID FROM LocationGenerics WHERE Name = @name", V("@name", SqlDbType.NVarChar, name ?? string.Empty));
            return id == null ? -1 : System.Convert.ToInt32(id);
        }

        /// <summary>
        /// Frees the name when another generic holds it (databases that take rows from the
        /// service).
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueFieldHelper.RenameOthers(mDbConnection, "LocationGenerics", "Name", name, id);
        }

        /// <summary>
        /// The active generics usable for any of the given uses, ordered by name.
        /// </summary>
        public List<WcfLocationGeneric> GetListOfAll(LocationGenericTypes types = LocationGenericTypes.All)
        {
            return new WcfLocationGenericGetter(mDbConnection).GetAll()
                .Where(g => (g.Types & types) != 0)
                .OrderBy(g => g.Name)
                .ToList();
        }

        /// <summary>
        /// The generics the children of a kit (parent tool) are placed at, each once.
        /// </summary>
        public List<WcfLocationGeneric> GetListForToolsParentChildParentId(int parentToolId)
        {
            var getter = new WcfLocationGenericGetter(mDbConnection);
            return ReadInts(mDbConnection,
                    "SELECT DISTINCT LocationGenericsId FROM ToolsParentChild WHERE ParentId = @parentId AND LocationGenericsId IS NOT NULL",
                    V("@parentId", SqlDbType.Int, parentToolId))
                .Select(getter.GetByPrimaryKey)
                .Where(g => g != null)
                .OrderBy(g => g.Name)
                .ToList();
        }
    }
}
