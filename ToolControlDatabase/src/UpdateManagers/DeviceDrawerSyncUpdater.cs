/*
 * Rebuilds one drawer's pockets in the database from a snapshot sent by a device. ManageUpdate
 * first unlinks tools from the drawer's pockets and deletes its pallets. It then walks the
 * snapshot's pocket entries: it inserts missing ROIs, adds or updates each pocket, remaps pallet
 * pocket ids from the device's local ids to stored ids, and relinks tools. Stored pockets that no
 * entry matched are deleted, the snapshot's pallets are inserted, and on the service database the
 * snapshot is written to the common log. Nothing in this class adds to RecordedEvents.
 */
using System.Collections.Generic;
using System.Linq;

using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class DeviceDrawerSyncUpdater : IDbUpdateManager
    {
        private readonly WcfDeviceDrawerSyncInfo mUpdate;
        private readonly bool mIsServiceDb;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceDrawerSyncUpdaterManageUpdate;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public DeviceDrawerSyncUpdater(WcfDeviceDrawerSyncInfo update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetPreviousInfo()
        {
            // The state before the sync is not captured, so there is nothing to report.
            return string.Empty;
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "null";
        }

        public string GetUpdateType()
        {
            return "DeviceDrawerSyncUpdater";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // First remove any tools that that may be assigned to pockets in our drawer.
            using (var dbCommand = DalFactory.GetDbCommand($@"UPDATE Tools SET PocketID = NULL
                WHERE ID IN (
                    SELECT t2.ID FROM Tools t2
                    INNER JOIN Pockets p ON t2.PocketID = p.ID
                    WHERE p.LocationID = @targetLocationID AND p.Drawer = @targetDrawer
                )", logInfo.DbConnection))
            {
                // Both statements are scoped by device location and drawer number. Tools are
                // unlinked here so that after the pocket loop relinks them, they point only at
                // pockets named in this snapshot.
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetLocationID", System.Data.SqlDbType.Int, mUpdate.DeviceLocationID));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetDrawer", System.Data.SqlDbType.Int, mUpdate.Drawer));

                dbCommand.ExecuteNonQuery();
            }

            // Delete any pallets as well.
            using (var dbCommand = DalFactory.GetDbCommand($@"DELETE FROM Pallets
            WHERE PalletPocketID IN (
            SELECT PalletPocketID FROM Pallets pall
            INNER JOIN Pockets pock ON pock.ID = pall.PalletPocketID
            WHERE pock.LocationID = @targetLocationID AND pock.Drawer = @targetDrawer)", logInfo.DbConnection))
            {
                // Pallets are deleted up front and re-added from PalletInfo at the end, so the
                // drawer's pallets are replaced wholesale rather than merged.
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetLocationID", System.Data.SqlDbType.Int, mUpdate.DeviceLocationID));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetDrawer", System.Data.SqlDbType.Int, mUpdate.Drawer));

                dbCommand.ExecuteNonQuery();
            }

            // Update our pocket info associated with this drawer.
            WcfRoiGetter roiGetter = new WcfRoiGetter(logInfo.DbConnection);
            RoiDb roiDb = new RoiDb(logInfo.DbConnection, mIsServiceDb);
            PocketsDb pocketsDb = new PocketsDb(logInfo.DbConnection, mIsServiceDb);
            WcfPocketGetter pocketGetter = new WcfPocketGetter(logInfo.DbConnection);

            // Starts as every stored pocket in the drawer. Matched entries are removed inside the
            // loop, so whatever is left afterwards is stale and gets deleted.
            List<WcfPocket> dbPockets = pocketGetter.FilterByDrawerAndDeviceLocation(mUpdate.Drawer, mUpdate.DeviceLocationID);
            foreach (var pocketInfo in mUpdate.PocketInfo)
            {
                // The ROI is looked up by the device's local id. If none exists, it is inserted
                // and the pocket is pointed at Roi.ID as it stands after Add. If one exists, the
                // pocket's ROIID stays as sent.
                var tempRoi = roiGetter.GetByPrimaryKey(pocketInfo.LocalRoiID);
                if (tempRoi is null)
                {
                    roiDb.Add(pocketInfo.Roi);
                    pocketInfo.Pocket.ROIID = pocketInfo.Roi.ID;
                }

                // A pocket counts as existing only when its local id equals the id of a stored
                // pocket in this same drawer.
                var dbPocket = dbPockets.FirstOrDefault(edp => edp.ID == pocketInfo.LocalPocketID);
                if (dbPocket is null)
                {
                    pocketsDb.Add(pocketInfo.Pocket);

                    // Update our pallets.
                    if (mUpdate.PalletInfo != null && mIsServiceDb)
                    {
                        // Pallets name pockets by local id, while Pocket.ID now holds the id after
                        // Add. For example, a pallet with PalletPocketID 5, whose local pocket 5
                        // was stored as 42, becomes 42. The remap happens only on the service
                        // database; elsewhere the ids stay as sent.
                        foreach (var pallet in mUpdate.PalletInfo)
                        {
                            if (pallet.PalletPocketID == pocketInfo.LocalPocketID)
                            {
                                pallet.PalletPocketID = pocketInfo.Pocket.ID;
                            }

                            if (pallet.ToolPocketID == pocketInfo.LocalPocketID)
                            {
                                pallet.ToolPocketID = pocketInfo.Pocket.ID;
                            }
                        }
                    }
                }
                else
                {
                    // Removing the pocket from dbPockets keeps it from being deleted in the
                    // cleanup loop.
                    pocketsDb.Update(pocketInfo.Pocket);
                    dbPockets.Remove(dbPocket);
                }

                // Finally, link tools assigned to the new pockets.
                using (var dbCommand = DalFactory.GetDbCommand(@"UPDATE Tools SET PocketID = @newPocketId WHERE ID = @targetId", logInfo.DbConnection))
                {
                    // Uses Pocket.ID, which for a new pocket is the id assigned by Add. If no tool
                    // has LocalToolID, the statement changes no rows.
                    dbCommand.Parameters.Add(DalFactory.GetDbParameter("@newPocketId", System.Data.SqlDbType.Int, pocketInfo.Pocket.ID));
                    dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", System.Data.SqlDbType.Int, pocketInfo.LocalToolID));

                    dbCommand.ExecuteNonQuery();
                }
            }

            // Remove any leftover pockets in the database and pallets.
            foreach (var pocket in dbPockets)
            {
                pocketsDb.Delete(pocket.ID);
            }

            if (mUpdate.PalletInfo != null)
            {
                // Pallets are inserted only after every pocket exists, so any remapped ids already
                // refer to stored pockets.
                PalletsDb palletDb = new PalletsDb(logInfo.DbConnection);
                foreach (var pallet in mUpdate.PalletInfo)
                {
                    palletDb.Add(pallet);
                }
            }

            // LOG the update.
            if (mIsServiceDb) 
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // PocketInfo was already enumerated in the loop above. An empty list logs the
                // single line "No pockets".
                if (mUpdate.PocketInfo.Count == 0)
                {
                    sb.AppendLine("No pockets");
                }
                else
                {
                    foreach (var pocket in mUpdate.PocketInfo)
                    {
                        sb.AppendLine(pocket.LogInfo());
                    }
                }

                if (mUpdate.PalletInfo != null)
                {
                    foreach (var pallet in mUpdate.PalletInfo)
                    {
                        sb.AppendLine(pallet.LogInfo());
                    }
                }

                Common.Log.Write(sb);
            }
        }

        /// <summary>
        /// Always returns an empty list, so the snapshot is applied exactly as sent.
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }
    }
}
