using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Pockets, the trained places of tools in device drawers.
    /// </summary>
    public class PocketsDb : IDbUpdater<WcfPocket>, IDbUpdaterBulk<WcfPocket>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new pockets.
        /// </summary>
        public PocketsDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfPocket pocket)
        {
            pocket.ID = Insert(mDbConnection, "Pockets", mUseDbIdentity, "ID", pocket.ID, Values(pocket));
        }

        /// <summary>
        /// Writes the pockets with their own IDs.
        /// </summary>
        public void Add(List<WcfPocket> pockets)
        {
            var db = new PocketsDb(mDbConnection, false);
            pockets.ForEach(db.Add);
        }

        public void Update(WcfPocket pocket)
        {
            DbRowHelper.Update(mDbConnection, "Pockets", V("ID", SqlDbType.Int, pocket.ID), Values(pocket));
        }

        public void Delete(int pocketId)
        {
            DbRowHelper.Delete(mDbConnection, "Pockets", V("ID", SqlDbType.Int, pocketId));
        }

        public WcfPocket GetById(int pocketId)
        {
            return new WcfPocketGetter(mDbConnection).GetByPrimaryKey(pocketId);
        }

        /// <summary>
        /// The pockets of the drawer at every location of this database (a device holds its own
        /// pockets only).
        /// </summary>
        public List<WcfPocket> GetForDrawer(int drawer)
        {
            var getter = new WcfPocketGetter(mDbConnection);
            return getter.GetFiltered(new List<string> { getter.Alias + ".Drawer = @drawer" },
                new List<DbParameter> { DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer) });
        }

        public WcfPocket GetByDrawerAndSNumber(int drawer, int sNumber)
        {
            return new WcfPocketGetter(mDbConnection).GetByDrawerAndSNumber(drawer, sNumber);
        }

        private static DbValue[] Values(WcfPocket pocket)
        {
            return new[]
            {
                V("LocationID", SqlDbType.Int, pocket.LocationID),
                V("Drawer", SqlDbType.Int, pocket.Drawer),
                V("Tolerance", SqlDbType.Int, pocket.Tolerance),
                V("ROIID", SqlDbType.Int, pocket.ROIID),
                V("MasterToolID", SqlDbType.Int, pocket.MasterToolID),
                V("FoamFilePartNumber", SqlDbType.NVarChar, pocket.FoamFilePartNumber),
                V("FoamFileSNumber", SqlDbType.Int, pocket.FoamFileSNumber)
            };
        }
    }
}
