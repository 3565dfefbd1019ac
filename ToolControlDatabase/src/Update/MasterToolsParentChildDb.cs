using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for MasterToolsParentChild, the kit templates.
    /// </summary>
    public class MasterToolsParentChildDb : IDbUpdater<WcfMasterToolParentChild>, IDbUpdaterBulk<WcfMasterToolParentChild>
    {
        private readonly DbConnection mDbConnection;

        public MasterToolsParentChildDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfMasterToolParentChild link)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO MasterToolsParentChild (ParentId, ChildId, MinQuantity, ReloadQuantity, LocationGenericsId)
                VALUES (@parentId, @childId, @minQuantity, @reloadQuantity, @locationGenericsId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, link.ParentId));
                command.Parameters.Add(DalFactory.GetDbParameter("@childId", SqlDbType.Int, link.ChildId));
                command.Parameters.Add(DalFactory.GetDbParameter("@minQuantity", SqlDbType.Decimal, link.MinQuantity));
                command.Parameters.Add(DalFactory.GetDbParameter("@reloadQuantity", SqlDbType.Decimal, link.ReloadQuantity));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationGenericsId", SqlDbType.Int, link.LocationGenericsId));
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfMasterToolParentChild> links)
        {
            links.ForEach(Add);
        }

        public void DeleteByParentId(int parentId)
        {
            Delete("ParentId", parentId);
        }

        public void DeleteByChildId(int childId)
        {
            Delete("ChildId", childId);
        }

        private void Delete(string column, int id)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM MasterToolsParentChild WHERE " + column + " = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }
    }
}
