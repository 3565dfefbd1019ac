/*
 * Restores a joining device's local database from the service. Each overridden sync step reports a
 * status, logs its name, requests one data stream, casts the result to the expected list type and
 * bulk-writes it through the matching Db class on the shared connection. Nearly every request is
 * keyed to the joining location. Devices are the exception and come back unkeyed. The issued-tool,
 * maintenance, kit and status steps go further: they purge rows tied to deactivated tools and then
 * record a pending update per received record, which needs the bulk write to happen first.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public class DbSyncerRestore : AbstractDeviceDbSyncer
    {
        /// <summary>
        /// deviceLocationId becomes mJoiningLocationId, the DataKey for every keyed stream request
        /// and the LocationId on each pending update written here.
        /// </summary>
        public DbSyncerRestore(IDisplayManagerInfo info, int deviceLocationId) : base(info, deviceLocationId) { }

        protected override void BatteriesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Batteries);
            mLog.Append("BatteriesSync ");
            // The cast assumes the stream for this data type deserializes to a List<WcfBattery>;
            // any other runtime type makes it throw InvalidCastException before anything is
            // written.
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfBattery>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.Batteries,
                DataKey = mJoiningLocationId
            }), new BatteryDb(mDbConnection));
        }

        protected override void DevicesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Devices);
            mLog.Append("DevicesSync ");
            // This overload passes only the data type, not the location key, so devices at all
            // locations are returned.
            var devices = (System.Collections.Generic.List<WcfDevice>)DeserializeStreamRequest(DbStreamDataTypes.Devices);
            // Devices held at another location lose their tool link before the write, e.g. joining
            // location 5, a device with InventoryLocationId 7 is stored with ToolId null, while
            // one at 5 keeps its ToolId.
            devices.Where(d => d.InventoryLocationId != mJoiningLocationId).ToList().ForEach(d => d.ToolId = null);
            WriteItemsToDbBulk(devices, new DeviceDb(mDbConnection));
        }

        protected override void DeviceParameterSync()
        {
            SynchronizationStatusUpdated(string.Concat(GUIStrings.Device, " - ", GUIStrings.Parameters));
            mLog.Append("DeviceParameterSync ");
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfParameter>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.DeviceParameters,
                DataKey = mJoiningLocationId
            }), new DeviceParametersDb(mDbConnection));
        }

        protected override void IssuedToolsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolsIssued);
            mLog.Append("IssuedToolsSync ");
            var db = new IssuedToolDb(mDbConnection);

            // The received list is kept in a variable because it drives both the bulk write and
            // the pending-update loop below.
            var unprocessed = (System.Collections.Generic.List<WcfIssuedTool>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.OpticalToolboxIssuedTools,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(unprocessed, db);

            //Don't show tools that were issued but are no longer active as lost.
            db.DeleteAllAssignedToDeactivatedTools();

            var dbPending = new PendingUpdateDb(mDbConnection);
            // One WcfPendingUpdate is built once and reused. Every record gets the same UtcNow
            // timestamp and issuance type, and only ToolId changes per iteration.
            var pendingUpdate = new WcfPendingUpdate
            {
                TimeUpdated = System.DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.Issuance
            };

            // One UpdateForDevice call per received record, so a tool appearing in three records
            // is sent three times. An empty stream writes nothing and records no updates.
            foreach (var record in unprocessed)
            {
                pendingUpdate.ToolId = record.ToolId;
                dbPending.UpdateForDevice(pendingUpdate);
            }
        }

        protected override void PalletsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pallets);
            mLog.Append("PalletsSync ");
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfPallet>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.Pallets,
                DataKey = mJoiningLocationId
            }), new PalletsDb(mDbConnection));
        }

        protected override void PocketsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Pockets);
            mLog.Append("PocketsSync ");
            // mUseServiceDb is passed to PocketsDb as given; RoiDb and ToolsDb get the same flag.
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfPocket>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.Pockets,
                DataKey = mJoiningLocationId
            }), new PocketsDb(mDbConnection, mUseServiceDb));
        }

        protected override void PocketSignaturesSync()
        {
            SynchronizationStatusUpdated("*Pocket Signatures");
            mLog.Append("PocketSignaturesSync ");
            // Unlike the other Db classes here, PocketSignaturesDb also receives the joining
            // location id.
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfPocketSignature>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.PocketSignatures,
                DataKey = mJoiningLocationId
            }), new PocketSignaturesDb(mDbConnection, mJoiningLocationId));
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        protected override void DrawerDataSync()
        {
            SynchronizationStatusUpdated("*Drawer Data");
            mLog.Append("DrawerDataSync ");
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfDrawerData>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.DrawerData,
                DataKey = mJoiningLocationId
            }), new DrawerDataDb(mDbConnection));
        }

        protected override void ROIsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ROIs);
            mLog.Append("ROIsSync ");
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfRoi>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.ROIs,
                DataKey = mJoiningLocationId
            }), new RoiDb(mDbConnection, mUseServiceDb));
        }

        protected override void ToolMaintenancesSync()
        {
            SynchronizationStatusUpdated(GUIStrings.ToolMaintenance);
            mLog.Append("ToolMaintenancesSync ");
            var db = new ToolMaintenanceDb(mDbConnection);

            var unprocessed = (System.Collections.Generic.List<WcfToolMaintenance>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.ToolMaintenance,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(unprocessed, db);
            // Runs after the bulk write so maintenance rows just received for deactivated tools
            // are also removed.
            db.DeleteAllAssignedToDeactivatedTools();

            var dbPending = new PendingUpdateDb(mDbConnection);
            var pendingUpdate = new WcfPendingUpdate
            {
                TimeUpdated = System.DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.MaintenanceStatus
            };

            foreach (var record in unprocessed)
            {
                pendingUpdate.ToolId = record.ToolId;
                dbPending.UpdateForDevice(pendingUpdate);
            }
        }

        protected override void ToolParentChildsSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Kits);
            mLog.Append("ToolParentChildsSync ");
            var db = new ToolsParentChildDb(mDbConnection);

            // Same pattern as issued tools: write, purge, then queue a pending update per record.
            var unprocessed = (System.Collections.Generic.List<WcfToolsParentChild>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.ToolParentChilds,
                DataKey = mJoiningLocationId
            });
            WriteItemsToDbBulk(unprocessed, db);
            // Parent-child rows are purged by their parent's deactivation, not the child's.
            db.DeleteAllWithParentsAssignedToDeactivatedTools();

            var dbPending = new PendingUpdateDb(mDbConnection);
            var pendingUpdate = new WcfPendingUpdate
            {
                TimeUpdated = System.DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.KitUpdated
            };

            foreach (var record in unprocessed)
            {
                // Kit updates are queued against ParentId, so a kit with four child rows produces
                // four updates for the same parent tool.
                pendingUpdate.ToolId = record.ParentId;
                dbPending.UpdateForDevice(pendingUpdate);
            }
        }

        protected override void ToolsSync()
        {
            SynchronizationStatusUpdated(ToolControlSystem.LocalizedEnums.EnumStrings.HotLinkTargetTypes_ToolsTab);
            mLog.Append("ToolsSync ");
            WriteItemsToDbBulk((System.Collections.Generic.List<WcfTool>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.Tools,
                DataKey = mJoiningLocationId
            }), new ToolsDb(mDbConnection, mUseServiceDb));
        }

        protected override void ToolStatusSync()
        {
            SynchronizationStatusUpdated(GUIStrings.Status);
            mLog.Append("ToolStatusSync ");
            var db = new ToolStatusDb(mDbConnection);

            var unprocessed = (System.Collections.Generic.List<WcfToolStatus>)DeserializeStreamRequest(new WcfDbStreamRequest
            {
                DataType = DbStreamDataTypes.ToolStatus,
                DataKey = mJoiningLocationId
            });
            // Written before the delete below so the purge also covers status rows that arrived in
            // this stream.
            WriteItemsToDbBulk(unprocessed, db);

            //Don't show tools that were issued but are no longer active as lost.
            db.DeleteAllAssignedToDeactivatedTools();

            var dbPending = new PendingUpdateDb(mDbConnection);
            var pendingUpdate = new WcfPendingUpdate
            {
                TimeUpdated = System.DateTime.UtcNow,
                LocationId = mJoiningLocationId,
                UpdateType = PendingUpdateTypes.ToolStatus
            };

            foreach (var record in unprocessed)
            {
                // This type exposes the tool id as ToolID, unlike ToolId on the other records.
                pendingUpdate.ToolId = record.ToolID;
                dbPending.UpdateForDevice(pendingUpdate);
            }
        }
    }
}
