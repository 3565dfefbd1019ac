/*
 * Pushes one drawer's pocket and pallet layout to the service and applies the service's reply
 * locally. Sync info is read on a short-lived connection that is disposed before the service call.
 * The returned pocket data is then remapped on a second connection opened inside a
 * TransactionScope. The remote call therefore never runs while a local connection or transaction
 * is held open.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public class DeviceDrawerSyncer
    {
        public void SyncWithService(IDeviceService service, DbConnectionStringBuilder dbConnectionString, int employeeId, int deviceLocationId, int drawerNumber, IUserDefinedFieldCacheProvider udfCache)
        {
            Log.Write($"About to sync drawer {drawerNumber} to service");

            WcfDeviceDrawerSyncInfo syncInfo;
            using (DbConnection conn = DalFactory.GetDbConnection(dbConnectionString))
            {
                conn.Open();
                var syncDb = new DeviceToolSyncDb(conn, employeeId, udfCache);
                syncInfo = syncDb.GetDrawerSyncInfoForService(drawerNumber, deviceLocationId);
            }

            // PalletInfo may be null and is logged as 0; PocketInfo is dereferenced directly.
            Log.Write($"Syncing {syncInfo.PocketInfo.Count} pockets with {syncInfo.PalletInfo?.Count ?? 0} pallet relationships to service");

            List<WcfPocketSyncData> deviceUpdatePocketInfo = service.SyncDeviceDrawer(syncInfo, employeeId);

            Log.Write($"Service returned drawer sync data, processing...");

            // The connection is opened inside the scope so it can enlist in the ambient
            // transaction; if RemapDevicePockets throws, Complete is skipped and disposing the
            // scope rolls the remap back.
            using (TransactionScope scope = new TransactionScope())
            {
                using (DbConnection conn = DalFactory.GetDbConnection(dbConnectionString))
                {
                    conn.Open();
                    var syncDb = new DeviceToolSyncDb(conn, employeeId, udfCache);
                    syncDb.RemapDevicePockets(deviceUpdatePocketInfo);
                }
                scope.Complete();
            }

            Log.Write($"Done syncing drawer to service");
        }
    }
}
