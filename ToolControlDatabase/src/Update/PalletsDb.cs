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
    /// Data access for Pallets (which tool pockets lie in which pallet pocket).
    /// </summary>
    public class PalletsDb : IDbUpdater<WcfPallet>, IDbUpdaterBulk<WcfPallet>
    {
        private readonly DbConnection mDbConnection;

        public PalletsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfPallet pallet)
        {
            InsertRow(mDbConnection, "Pallets",
                V("LocationID", SqlDbType.Int, pallet.LocationID),
                V("PalletPocketID", SqlDbType.Int, pallet.PalletPocketID),
                V("ToolPocketID", SqlDbType.Int, pallet.ToolPocketID));
        }

        public void Add(List<WcfPallet> pallets)
        {
            pallets.ForEach(Add);
        }

        /// <summary>
        /// Removes the pocket from pallets on either side: as a pallet and as a tool pocket in
        /// one.
        /// </summary>
        public void DeleteAnyLinkstoPocket(int pocketId)
        {
            Execute(mDbConnection, "DELETE FROM Pallets WHERE PalletPocketID = @pocketId OR ToolPocketID = @pocketId", V("@pocketId", SqlDbType.Int, pocketId));
        }

        /// <summary>
        /// The pallets whose pallet pocket is in the drawer.
        /// </summary>
        public List<WcfPallet> GetListForDrawer(int drawer)
        {
            return new WcfPalletGetter(mDbConnection).FilterByDrawerNumber(drawer);
        }
    }
}
