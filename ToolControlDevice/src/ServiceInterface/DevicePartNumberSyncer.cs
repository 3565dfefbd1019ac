/*
 * Pushes the device's local default tools to the service in batches and applies the service's
 * answer to the local database. The local list is read once, on its own connection. Each batch is
 * then sent with SyncDevicePartNumbers, and the returned sync infos are remapped locally inside a
 * transaction. The ids from every answer are collected and returned without duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public class DevicePartNumberSyncer
    {
        /// <summary>
        ///  Send all local part numbers to service in batches, remap them locally and return the distinct part number ids still to be synced
        /// </summary>
        public List<int> SyncWithService(IDeviceService service, System.Data.Common.DbConnectionStringBuilder dbConnectionString, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            // For example, 250 local tools give batches starting at 0, 100 and 200, holding 100,
            // 100 and 50 tools. With no local tools the loop never runs and an empty list is
            // returned.
            const int partNumbersPerSync = 100;

            Log.Write("About to sync part numbers to service");

            List<WcfDefaultTool> localDefaults;

            using (var conn = DalFactory.GetDbConnection(dbConnectionString))
            {
                conn.Open();
                localDefaults = new DefaultToolDb(conn).GetListOfLocal().ToList();
            }

            // Can be a large list of default tools, so break up calls into groups
            int deviceDefaultToolsTotal = localDefaults.Count;

            Log.Write($"Syncing {deviceDefaultToolsTotal} default part numbers to service in batches of {partNumbersPerSync}");
            var partNumersToBeSynced = new List<int>();

            for (int i = 0; i < deviceDefaultToolsTotal; i += partNumbersPerSync)
            {
                var deviceDefaultToolBatch = localDefaults.Skip(i).Take(partNumbersPerSync).Select(d => new WcfNewToolMasterInfo(d, null)).ToList();

                // The service call is made outside the transaction. A failure in the remap below
                // rolls back only this batch's local changes, after the service call for it has
                // already returned, and earlier batches stay committed.
                var partNumberSyncInfos = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => service.SyncDevicePartNumbers(deviceDefaultToolBatch));

                using (var outerTran = new TransactionScope())
                {
                    // The connection is opened inside the TransactionScope so that it enlists in
                    // it. Complete marks the remap to commit when the scope is disposed.
                    using (var conn = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        conn.Open();

                        var devicePartNumberSyncDb = new DevicePartNumberSyncDb(conn, deviceLocationId, udfCache);

                        devicePartNumberSyncDb.RemapDevicePartNumbers(partNumberSyncInfos);
                    }

                    outerTran.Complete();
                }
                
                // Both the default master id and the updated master tool id of each answer are
                // kept. Distinct below removes repeats, such as an id that appears in both fields
                // or in several batches.
                partNumersToBeSynced.AddRange(partNumberSyncInfos.Select(r => r.DeviceDefaultTool.MasterIdDefault));
                partNumersToBeSynced.AddRange(partNumberSyncInfos.Select(r => r.MasterToolUpdate.Id));
            }

            Log.Write("Done syncing part numbers to service");

            var distinctPartNumbersToBeSynced = partNumersToBeSynced.Distinct().ToList();
            return distinctPartNumbersToBeSynced;
        }
    }
}
