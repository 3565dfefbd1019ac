using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for PersonalTools; ids are always given by the database.
    /// </summary>
    public class PersonalToolsDb : IDbUpdater<WcfPersonalTool>
    {
        private readonly DbConnection mDbConnection;

        public PersonalToolsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfPersonalTool tool)
        {
            tool.Id = Insert(mDbConnection, "PersonalTools", true, "ID", tool.Id, Values(tool));
        }

        public void Update(WcfPersonalTool tool)
        {
            DbRowHelper.Update(mDbConnection, "PersonalTools", V("ID", SqlDbType.Int, tool.Id), Values(tool));
        }

        public void Delete(WcfPersonalTool tool)
        {
            DbRowHelper.Delete(mDbConnection, "PersonalTools", V("ID", SqlDbType.Int, tool.Id));
        }

        /// <summary>
        /// The personal tool, or null.
        /// </summary>
        public WcfPersonalTool GetById(int id)
        {
            return new WcfPersonalToolGetter(mDbConnection).GetByPrimaryKey(id);
        }

        private static DbValue[] Values(WcfPersonalTool tool)
        {
            return new[]
            {
                V("OwnerID", SqlDbType.Int, tool.OwnerId),
                V("PartNumber", SqlDbType.NVarChar, tool.PartNumber ?? string.Empty),
                V("Description", SqlDbType.NVarChar, tool.Description ?? string.Empty),
                V("Notes", SqlDbType.NVarChar, tool.Notes),
                V("StatusFlags", SqlDbType.BigInt, unchecked((long)tool.StatusFlags))
            };
        }
    }
}
