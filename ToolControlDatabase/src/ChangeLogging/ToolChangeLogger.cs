/*
 * Turns a tool change update into a list of event-log entries by comparing the new values with the
 * previous tool state. The public update extension first settles one home location for the tool,
 * which an attached device overrides with its inventory location, and one logging parent for that
 * location. It then passes both to the per-area loggers for the tool record, status changes,
 * maintenance records, kit children, issue record and pocket id. Event logs already carried by the
 * update are appended last. CreateIssuedToolLogs calls itself for kit children that get their own
 * issue entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using ToolControlOperations.EventLog.Events.Device;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class ToolChangeLogger
    {
        /// <summary>
        /// The previous tool may be null only for the tool record and the pocket id. Maintenance
        /// changes and an issued-tool change dereference previousTool directly, so it must be
        /// present when either is in the update.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfToolChangeUpdate update, WcfToolUpdate previousTool,
            Func<int?, int?> parentLoggingIdGetter, LogInfo info, EventLogInfo eventLogInfo,
            IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            //If a cached parent location getter wasn't given then build a new cache
            parentLoggingIdGetter = parentLoggingIdGetter ?? new LocationTreeDb(info.DbConnection).GetParentLocationLoggingForLocationId_CachedGetter();
            List<WcfEventLog> logs = new List<WcfEventLog>();
            // The home location comes from the tool change when one is sent; otherwise the stored
            // tool is loaded by update.Id.
            int toolHomeLocationId = update.ToolChange?.HomeLocationID ?? new WcfToolGetter(info.DbConnection).GetByPrimaryKey(update.Id).HomeLocationID;
            WcfDevice device = new WcfDeviceGetter(info.DbConnection).GetByToolId(update.Id);
            // A tool held by a device logs against the device's inventory location, even when the
            // tool change names a different home.
            if (device != null)
                toolHomeLocationId = device.InventoryLocationId;
            // The parent is resolved once here and reused by every sub-logger below. The cached
            // getter is used only for the issued tool's work location.
            int toolHome_ParentId = new LocationTreeDb(info.DbConnection).GetParentLocationLoggingForLocationId(toolHomeLocationId);
            if (update.ToolChange != null)
                logs.AddRange(update.ToolChange.LogChanges(previousTool == null ? null : previousTool.Tool, toolHome_ParentId, info));
            foreach (WcfToolStatusUpdate statusChange in update.ToolStatusChanges)
            {
                string customStatusLogMessage = null;
                // Only these two reasons add a confirmation-declined entry and a custom message.
                // Any other reason leaves the message null, so the status entry uses its default
                // text.
                switch ((StatusLogReasons)statusChange.LogReason)
                {
                    case StatusLogReasons.NotConfirmedReturnForOtherUser:
                        // The extra entry is written only when the same update returns at least
                        // one unit. Without a return, nothing extra is logged and the message
                        // stays null.
                        if (update.IssuedToolChange != null && update.IssuedToolChange.QuantityToReturn > 0)
                        {
                            logs.Add(ToolConfirmationLogBuilder.ReturnOthersToolDeclined(eventLogInfo, info.LogTime, update.IssuedToolChange.EmployeeId, statusChange.ToolStatus.ToolID,
                                toolHomeLocationId, null, update.IssuedToolChange.IssuedTool.LocationId, update.IssuedToolChange.IssuedTool.GenericId, update.IssuedToolChange.IssuedTool.WorkOrder, null));
                            customStatusLogMessage = EnumStrings.LogActions_OtherUserToolReturnDeclined;
                        }
                        break;
                    case StatusLogReasons.NotConfirmedToolInfo:
                        if (update.IssuedToolChange != null && update.IssuedToolChange.QuantityToReturn > 0)
                        {
                            logs.Add(ToolConfirmationLogBuilder.ToolInfoConfirmDeclined(eventLogInfo, info.LogTime, update.IssuedToolChange.EmployeeId, statusChange.ToolStatus.ToolID,
                                toolHomeLocationId, null, update.IssuedToolChange.IssuedTool.LocationId, update.IssuedToolChange.IssuedTool.GenericId, update.IssuedToolChange.IssuedTool.WorkOrder, null));
                            customStatusLogMessage = EnumStrings.LogActions_ConfirmToolInfoDeclined;
                        }
                        break;
                }
                // Clearing selects a Deleted status entry instead of an Added one. Both carry the
                // custom message chosen above.
                if (statusChange.Clearing)
                    logs.Add(ToolStatusLogBuilder.Deleted(info.EmployeeId,
                        statusChange.EmployeeId, statusChange.ToolStatus.ToolID, toolHomeLocationId, toolHome_ParentId, statusChange.ToolStatus.StatusID, eventLogInfo, info.LogTime, customStatusLogMessage));
                else
                    logs.Add(ToolStatusLogBuilder.Added(info.EmployeeId,
                        statusChange.EmployeeId, statusChange.ToolStatus.ToolID, toolHomeLocationId, toolHome_ParentId, statusChange.ToolStatus.StatusID, eventLogInfo, info.LogTime, customStatusLogMessage));
            }
            foreach (WcfToolMaintenance tm in update.ToolMaintenanceChanges)
            {
                // Each maintenance change must match a record in previousTool.ToolMaintenances,
                // because First throws when none matches. Only changes to existing records belong
                // in this list.
                var old = previousTool.ToolMaintenances.First(m => m.IdMatch(tm));//Will be non null for modified ToolMaintenances
                logs.AddRange(ToolMaintenanceChangeLogger.LogChanges(tm, old, toolHomeLocationId, toolHome_ParentId, info));
            }
            // When the tool change deactivates the tool, the kit logger gets an empty array rather
            // than the update's list. It still runs even if KitTools is null; with no deactivation
            // and null KitTools it is skipped.
            WcfToolsParentChild[] kitTools = (update.ToolChange?.Deactivated ?? false) ? new WcfToolsParentChild[0] : update.KitTools;
            if (kitTools != null)
                logs.AddRange(ToolParentChildChangeLogger.LogChanges(kitTools, previousTool, toolHomeLocationId, toolHome_ParentId, info));
            if (update.IssuedToolChange != null)
                logs.AddRange(CreateIssuedToolLogs(update.Id, update.IssuedToolChange, previousTool.IssuedTool,
                    toolHomeLocationId, toolHome_ParentId, parentLoggingIdGetter(update.IssuedToolChange.IssuedTool.LocationId), info, eventLogInfo, userDefinedFieldCache));
            if (update.PocketIdUpdate.HasValue)
                logs.Add(ToolLogBuilder.PocketIdChanged(info.LogTime, info.EmployeeId, update.Id, previousTool?.Tool.PocketID, update.PocketIdUpdate.Value, toolHomeLocationId,
                    toolHome_ParentId, eventLogInfo.SessionID, eventLogInfo.DeviceLocationId));
            // Included logs are added unchanged after all generated entries.
            if (update.IncludedEventLogs != null)
                logs.AddRange(update.IncludedEventLogs);
            return logs;
        }

        /// <summary>
        /// Issue and return are each logged when their quantity is positive. When both are zero,
        /// the update is treated as an edit and diffed field by field against prevIssued, which
        /// must then be non-null. master is passed in only by the recursive call, so a child is not
        /// fetched twice. eventLogInfo must be non-null, because DeviceLocationId is read from it
        /// directly.
        /// </summary>
        private static List<WcfEventLog> CreateIssuedToolLogs(int toolId, WcfIssuedToolUpdate issuedUpdate, WcfIssuedTool prevIssued, int toolHomeLocationId, int toolHomeParentId,
            int? workLocationLookup, LogInfo info, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider userDefinedFieldCache, WcfMasterTool master = null)
        {
            var logs = new List<WcfEventLog>();
            if (issuedUpdate.QuantityToIssue > 0)
            {
                logs.Add(IssuedToolLogBuilder.Added(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId, toolHomeParentId, workLocationLookup,
                    issuedUpdate.QuantityToIssue, eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId));
                // Each alerted status on the tool adds a BadStatus entry, attributed to the
                // employee receiving the tool rather than the logged-in user. Example: issuing 2
                // units of a tool with one alerted status yields Added plus one BadStatus.
                foreach (var badStatus in new WcfToolStatusGetter(info.DbConnection).FilterByAlertedStatusAndToolId(toolId))
                    logs.Add(IssuedToolLogBuilder.BadStatus(info.LogTime, issuedUpdate.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId, toolHomeParentId,
                        workLocationLookup, eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId, badStatus.StatusID));
            }
            if (issuedUpdate.QuantityToReturn > 0)
                logs.Add(IssuedToolLogBuilder.Returned(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId, toolHomeParentId, workLocationLookup,
                    issuedUpdate.QuantityToReturn, prevIssued?.Quantity ?? issuedUpdate.QuantityToIssue, eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId));
            if (issuedUpdate.QuantityToIssue == 0 && issuedUpdate.QuantityToReturn == 0)
            {
                // A location move is logged as removal from the old record followed by addition on
                // the new one.
                if (issuedUpdate.IssuedTool.LocationId != prevIssued.LocationId)
                {
                    logs.Add(IssuedToolLogBuilder.LocationRemoved(info.LogTime, info.EmployeeId, prevIssued, toolHomeLocationId, toolHomeParentId,
                        workLocationLookup));
                    logs.Add(IssuedToolLogBuilder.LocationAdded(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId,
                        toolHomeParentId, workLocationLookup));
                }
                if (issuedUpdate.IssuedTool.EmployeeId != prevIssued.EmployeeId)
                {
                    // Unlike LocationRemoved, this entry takes the new record and receives the
                    // previous employee id separately.
                    logs.Add(IssuedToolLogBuilder.EmployeeRemoved(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId,
                        toolHomeParentId, workLocationLookup, prevIssued.EmployeeId));
                    logs.Add(IssuedToolLogBuilder.EmployeeAdded(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId,
                        toolHomeParentId, workLocationLookup));
                }
                // The removal is logged only when a generic was set before, and the addition only
                // when one is set now. Going from null to a value therefore logs only
                // GenericAdded.
                if (issuedUpdate.IssuedTool.GenericId != prevIssued.GenericId)
                {
                    if (prevIssued.GenericId.HasValue)
                        logs.Add(IssuedToolLogBuilder.GenericRemoved(info.LogTime, info.EmployeeId, prevIssued, toolHomeLocationId, toolHomeParentId, workLocationLookup));
                    if (issuedUpdate.IssuedTool.GenericId.HasValue)
                        logs.Add(IssuedToolLogBuilder.GenericAdded(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId,
                            toolHomeParentId, workLocationLookup));
                }
                // Only the change out of transit is logged; moving into transit produces no entry.
                if (!issuedUpdate.IssuedTool.InTransit && prevIssued.InTransit)
                {
                    logs.Add(IssuedToolLogBuilder.InTransitDisabled(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId, toolHomeParentId,
                        workLocationLookup));
                }
                if (issuedUpdate.IssuedTool.IssuedTime != prevIssued.IssuedTime)
                {
                    logs.Add(IssuedToolLogBuilder.IssuedTimeChanged(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId,
                        toolHomeParentId, workLocationLookup, prevIssued.IssuedTime));
                }
                if (issuedUpdate.IssuedTool.Quantity != prevIssued.Quantity)
                {
                    logs.Add(IssuedToolLogBuilder.QuantityChanged(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId,
                            toolHomeParentId, workLocationLookup, prevIssued.Quantity));
                }
                if (issuedUpdate.IssuedTool.WorkOrder != prevIssued.WorkOrder)
                {
                    logs.Add(IssuedToolLogBuilder.WorkOrderChanged(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool, toolHomeLocationId,
                        toolHomeParentId, workLocationLookup, prevIssued.WorkOrder));
                }
            }
            WcfMasterToolGetter masterGetter = new WcfMasterToolGetter(info.DbConnection, userDefinedFieldCache);
            master = master ?? masterGetter.GetByToolId(toolId);
            // Child events are produced only for kits that record them.
            if (master.IssueBehavior == IssueBehavior.Kit && master.RecordChildEvents)
            {
                var childIds = new ToolsParentChildDb(info.DbConnection).GetChildIdListForParentId(toolId);
                childIds.ForEach(childId =>
                {
                    var child = masterGetter.GetByToolId(childId);
                    // Only durable children that have no issue record of their own get a synthetic
                    // entry.
                    if (IssueBehaviorHelper.IsDurable(child.IssueBehavior) && new IssuedToolDb(info.DbConnection).GetById(childId) == null)
                    {
                        // The child record copies the parent's employee, location, generic, work
                        // order and transit flag. It uses quantity 1, the log time as issue time
                        // and the parent's issue and return quantities.
                        var childIssuedUpdate = new WcfIssuedToolUpdate(new WcfIssuedTool
                        {
                            ToolId = childId,
                            LoggingToolId = childId,
                            IssueBehavior = child.IssueBehavior,
                            EmployeeId = issuedUpdate.EmployeeId,
                            LocationId = issuedUpdate.IssuedTool.LocationId,
                            GenericId = issuedUpdate.IssuedTool.GenericId,
                            WorkOrder = issuedUpdate.IssuedTool.WorkOrder,
                            IssuedTime = info.LogTime,
                            InTransit = issuedUpdate.IssuedTool.InTransit,
                            Quantity = 1
                        },
                        issuedUpdate.EmployeeId,
                        issuedUpdate.QuantityToIssue,
                        issuedUpdate.QuantityToReturn);
                        // The child is passed as master, so a child that is itself a recording kit
                        // recurses into its own children. The parent's prevIssued is reused for
                        // every child.
                        logs.AddRange(CreateIssuedToolLogs(childId, childIssuedUpdate, prevIssued, toolHomeLocationId, toolHomeParentId, workLocationLookup, info, eventLogInfo, userDefinedFieldCache, child));
                    }
                });
            }
            return logs;
        }

        /// <summary>
        /// With no old tool, an Added entry is logged and a new WcfTool built from update.ID
        /// becomes the baseline. Every field that differs from that instance then logs its own
        /// change entry.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfTool update, WcfTool old, int parentLocationId, LogInfo info)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();
            if (old == null)
            {
                logs.Add(ToolLogBuilder.Added(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, parentLocationId));
                old = new WcfTool(update.ID);
            }
            if (update.Deactivated && !old.Deactivated)
                logs.Add(ToolLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, parentLocationId));
            if (!update.Deactivated && old.Deactivated)
                logs.Add(ToolLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, parentLocationId));
            if (update.CustomerID != old.CustomerID)
                logs.Add(ToolLogBuilder.CustomIdChanged(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, old.CustomerID, update.CustomerID, parentLocationId));
            if (update.SerialNumber != old.SerialNumber)
                logs.Add(ToolLogBuilder.SerialNumberChanged(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, old.SerialNumber, update.SerialNumber, parentLocationId));
            if (update.Quantity != old.Quantity)
                logs.Add(ToolLogBuilder.QuantityChanged(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, old.Quantity.ToString(), update.Quantity.ToString(),
                    parentLocationId));
            if (update.User01 != old.User01)
            {
                // The display name of the user-defined field is read from a service parameter, and
                // only when the field changed.
                var parameterDb = new ServiceParametersDb(info.DbConnection);
                WcfParameter u1 = parameterDb.Get(ParameterNamesService.UDF01NameRename);
                logs.Add(ToolLogBuilder.UserDefinedField01Change(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, u1.ValueText, old.User01, update.User01,
                    parentLocationId));
            }
            if (update.User02 != old.User02)
            {
                var parameterDb = new ServiceParametersDb(info.DbConnection);
                WcfParameter u1 = parameterDb.Get(ParameterNamesService.UDF02NameRename);
                logs.Add(ToolLogBuilder.UserDefinedField02Change(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, u1.ValueText, old.User02, update.User02,
                    parentLocationId));
            }
            if (update.ColorTag != old.ColorTag)
            {
                // A color tag change logs deletion of the old tag when one existed, then addition
                // of the new tag when one is set.
                if (old.ColorTag.HasValue)
                    logs.Add(ToolLogBuilder.ColorTagDeleted(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, old.ColorTag.Value, parentLocationId));
                if (update.ColorTag != null)
                    logs.Add(ToolLogBuilder.ColorTagAdded(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, update.ColorTag.Value, parentLocationId));
            }
            if (update.Tag != old.Tag)
            {
                // Because IsNullOrEmpty is used, a change between null and an empty string enters
                // this block but logs nothing.
                if (!string.IsNullOrEmpty(old.Tag))
                    logs.Add(TagLogBuilder.ToolDeleted(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, parentLocationId, old.Tag));
                if (!string.IsNullOrEmpty(update.Tag))
                    logs.Add(TagLogBuilder.ToolAdded(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, parentLocationId, update.Tag));
            }
            if (update.MasterToolID != old.MasterToolID)
                logs.Add(ToolLogBuilder.MasterToolChanged(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID, old.MasterToolID, update.MasterToolID, parentLocationId));
            if (update.PocketID != old.PocketID)
                logs.Add(ToolLogBuilder.PocketIdChanged(info.LogTime, info.EmployeeId, update.ID, old.PocketID, update.PocketID, update.HomeLocationID, parentLocationId,
                    null, update.DeviceLocationID));
            if (update.HomeLocationID != old.HomeLocationID)
            {
                int? previousParentId = null, previousLocationId = null;
                // A home location of 0 means there was no previous home, as for a new tool. In
                // that case the previous location and its parent are logged as null instead of
                // being looked up.
                if (old.HomeLocationID != default(int))
                {
                    previousLocationId = old.HomeLocationID;
                    previousParentId = new LocationTreeDb(info.DbConnection).GetParentLocationLoggingForLocationId(old.HomeLocationID);
                }
                logs.Add(ToolLogBuilder.HomeLocationChanged(info.LogTime, info.EmployeeId, update.ID, previousLocationId, previousParentId, update.HomeLocationID, parentLocationId));
            }
            return logs;
        }
    }
}
