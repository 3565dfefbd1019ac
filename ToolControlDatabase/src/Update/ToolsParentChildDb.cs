using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ToolsParentChild, the kits: each child tool has at most one parent, and
    /// TopParentId names the outermost kit of the chain.
    /// </summary>
    public class ToolsParentChildDb : IDbUpdater<WcfToolsParentChild>, IDbUpdaterBulk<WcfToolsParentChild>
    {
        private readonly DbConnection mDbConnection;

        public ToolsParentChildDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Sets the parent of the child tool. A ParentId of -1 only removes the child's link.
        /// Without a TopParentId the parent's top parent is taken.
        /// </summary>
        public void Add(WcfToolsParentChild link)
        {
            Execute(mDbConnection, "DELETE FROM ToolsParentChild WHERE ChildId = @childId", V("@childId", SqlDbType.Int, link.ChildId));
            if (link.ParentId == -1)
            {
                return;
            }
            int topParentId = link.TopParentId ?? GetTopParentId(link.ParentId);
            Execute(mDbConnection, "INSERT INTO ToolsParentChild (ParentId, ChildId, LocationGenericsId, TopParentId) VALUES (@parentId, @childId, @locationGenericsId, @topParentId)",
                V("@parentId", SqlDbType.Int, link.ParentId), V("@childId", SqlDbType.Int, link.ChildId), V("@locationGenericsId", SqlDbType.Int, link.LocationGenericsId), V("@topParentId", SqlDbType.Int, topParentId));
        }

        public void Add(List<WcfToolsParentChild> links)
        {
            links.ForEach(Add);
        }

        public void Delete(WcfToolsParentChild link)
        {
            Execute(mDbConnection, "DELETE FROM ToolsParentChild WHERE ChildId = @childId", V("@childId", SqlDbType.Int, link.ChildId));
        }

        /// <summary>
        /// Removes the links whose parent tool is deactivated.
        /// </summary>
        public void DeleteAllWithParentsAssignedToDeactivatedTools()
        {
            Execute(mDbConnection, "DELETE FROM ToolsParentChild WHERE ParentId IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        public List<int> GetChildIdListForParentId(int parentId)
        {
            return new WcfToolsParentChildGetter(mDbConnection).FilterByParentId(parentId).Select(l => l.ChildId.Value).ToList();
        }

        public List<WcfToolsParentChild> GetListOfAll()
        {
            return new WcfToolsParentChildGetter(mDbConnection).GetAll();
        }

        /// <summary>
        /// Recomputes the top parent of every link from the parent links.
        /// </summary>
        public void RefreshAllTopParentIds()
        {
            var links = GetListOfAll();
            var parentOf = links.ToDictionary(l => l.ChildId.Value, l => l.ParentId);
            foreach (var link in links)
            {
                int top = link.ParentId;
                var seen = new HashSet<int> { link.ChildId.Value };
                while (parentOf.TryGetValue(top, out int above) && seen.Add(top))
                {
                    top = above;
                }
                if (link.TopParentId != top)
                {
                    Execute(mDbConnection, "UPDATE ToolsParentChild SET TopParentId = @topParentId WHERE ChildId = @childId", V("@topParentId", SqlDbType.Int, top), V("@childId", SqlDbType.Int, link.ChildId));
                }
            }
        }

        private int GetTopParentId(int parentId)
        {
            using (var command = DalFactory.GetDbCommand("SELECT TopParentId FROM ToolsParentChild WHERE ChildId = @parentId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId));
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? parentId : Convert.ToInt32(result);
            }
        }
    }
}
