/*
 * Pushes local tool changes to the service and applies the service's answers back to the local
 * database. SyncWithService reads every pending update over one short-lived connection. It then
 * sends them in batches of 100 through ToolUpdateToServiceHandleInfoConflict and applies each
 * batch's results in its own transaction. The helper calls UpdateTools; if the service rejects
 * duplicate Tag, ColorTag or CustomerID values, it blanks those fields, adds an InfoConflict
 * status and retries once. Any other fault ends the sync with an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.Transactions;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public class DeviceToolSyncer
    {
        /// <param name="service">interface round the WCF service</param>
        public void SyncWithService(IDeviceService service, DbConnectionStringBuilder dbConnectionString, int employeeId, IUserDefinedFieldCacheProvider udfCache)
        {
            Log.Write("About to sync tools to service");
            List<WcfToolUpdate> tus;
            int count;
            // This connection is disposed before any service call, so no database connection stays
            // open while waiting on the network.
            using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString)) {
                dbConnection.Open();
                var tm = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
                tus = tm.GetToolSyncInfoForService();
            }
            count = tus.Count;

            const int syncBatchSize = 100;
            Log.Write($"Syncing {count} local tools to service in batches of {syncBatchSize}");

            // Example: 250 updates give batches at i = 0, 100 and 200 of 100, 100 and 50 tools;
            // with 0 updates the loop never runs.
            for (var i = 0; i < count; i += syncBatchSize) {
                var lt = tus.Skip(i).Take(syncBatchSize).ToList();
                Log.Write($"Syncing local tools starting at index {i}");

                List<WcfToolUpdate> syncResults;
                var dupsFound = ToolUpdateToServiceHandleInfoConflict(lt, service, out syncResults);
                
                // The connection is opened inside the scope so its work joins the transaction. An
                // exception before Complete rolls back only this batch. Batches that already
                // completed stay committed, and the tools for the current batch may already have
                // been accepted by the service.
                using (var scope = new TransactionScope()) {
                    using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString)) {
                        dbConnection.Open();
                        var osm = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
                        // An empty event log list is passed, so the remap records no event logs
                        // from here.
                        osm.RemapDeviceTools(syncResults, new List<WcfEventLog>());
                    }

                    scope.Complete();
                }
            }

            Log.Write("Done syncing tools to service");
        }

        // static to facilitate testing
        public static bool ToolUpdateToServiceHandleInfoConflict(List<WcfToolUpdate> toolUpdates, IDeviceService service, out List<WcfToolUpdate> syncResults)
        {
            var dupesFound = false;
            syncResults = null;

            try
            {
                syncResults = service.UpdateTools(toolUpdates);
            }
            catch (FaultException<CustomFault> cf)
            {
                // A fault without validation errors is rethrown below as a ToolControlException
                // carrying the service's condition.
                if (cf.Detail.ValidationErrors != null && cf.Detail.ValidationErrors.Length > 0)
                {
                    Log.Write(Log.Type.MINOR, $"Received {cf.Detail.ValidationErrors.Length} validation errors from service, attempting to correct");
                    dupesFound = true;

                    foreach (var validationError in cf.Detail.ValidationErrors)
                    {
                        Log.Write(validationError.LogInfo());
                        // Any error that is not NotUnique aborts the whole batch, even if fields
                        // for earlier errors in the same fault were already blanked.
                        if (validationError.Type == ValidationErrorTypes.NotUnique)
                        {
                            // Validation errors identify the tool by ItemId, which is matched
                            // against each update's ToolID.
                            var tu = toolUpdates.FirstOrDefault(ltu => ltu.ToolID == validationError.ItemId);

                            // just remove the info causing the conflict
                            if (tu != null)
                            {
                                // Only Tag, ColorTag and CustomerID can be blanked to resolve a
                                // conflict; any other field named as NotUnique ends the sync with
                                // an exception.
                                switch (validationError.Field)
                                {
                                    case FieldTypes.Tag:
                                        tu.Tool.Tag = null;
                                        break;
                                    case FieldTypes.ColorIdTag:
                                        tu.Tool.ColorTag = null;
                                        break;
                                    case FieldTypes.CustomerId:
                                        tu.Tool.CustomerID = null;
                                        break;
                                    default:
                                        Log.Write(Log.Type.MAJOR, "Unexpected field identified as NotUnique");
                                        throw new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.DEVICE_COULD_NOT_DETECT_FIELD_TYPE_FOR_NON_UNIQUE_FIELD, validationError.Field.ToString()));
                                }

                                // once the conflict has been corrected, we need to				
                                // update the tool status with the info conflict status						
                                // so that it knows to run again						
                                var lToolStatus = new List<WcfToolStatus>(tu.ToolStatuses ?? Array.Empty<WcfToolStatus>()) { new WcfToolStatus {
                                    // Adds an InfoConflict status to any existing statuses so the
                                    // tool's changed state is processed again. It is stamped in
                                    // UTC with no employee.
                                    StatusID = (int) ToolStatuses.InfoConflict,						
                                    DateApplied = DateTime.UtcNow,						
                                    EmployeeID = null,						
                                    ToolID = tu.ToolID,						
                                    Info = null						
                                }};
                                // Existing statuses are kept and the new one is appended; a null
                                // status array is treated as empty.
                                tu.ToolStatuses = lToolStatus.ToArray();
                            }
                            else
                            {
                                Log.Write(Log.Type.MAJOR, "Could not find toolID to correct validation error");
                                throw new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.COULD_NOT_FIND_TOOL_ID_TO_AUTOCORRECT_INVENTORY_MISMATCH, validationError.ItemId.ToString()));
                            }
                        }
                        else
                            throw new ToolControlValidationException(cf.Detail.Condition.Location, cf.Detail.ValidationErrors.ToList());
                    }
                    Log.Write("Retrying inventory sync");


                    // and retry after fixing any problems
                    try
                    {
                        // There is exactly one retry: a second fault is not corrected again and
                        // surfaces as a ToolControlException with its condition.
                        syncResults = service.UpdateTools(toolUpdates);
                    }
                    catch (FaultException<CustomFault> ce)
                    {
                        throw new ToolControlException(ce.Detail.Condition);
                    }
                }
                else
                    throw new ToolControlException(cf.Detail.Condition);
            }
            catch (Exception e)
            {
                // Exceptions thrown from the catch block above skip this clause, so it logs only
                // failures from the first UpdateTools call that are not CustomFault faults, such
                // as communication errors.
                Log.Write(e);
                // A bare throw rethrows the exception with its original stack trace after logging.
                throw;
            }

            // True means at least one conflict was corrected and the results come from the retry.
            return dupesFound;
        }
    }
}
