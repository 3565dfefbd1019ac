/*
 * Applies one status, given by the edit request's EditId, to many tools at once; the prompt
 * describes this as clearing that status. The base class calls ConstructMassEditItem once per
 * target. Each item wraps a tool change update that carries only a single status update, stamped
 * with the current employee. Before the updates are sent, SendUpdate requires a device location.
 * For the NeedsConfirm and NeedsVerification statuses it also attaches remote-clear event logs,
 * and the confirmation prompt adds a warning with the tool count.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.Events.Device;
using LocalizedText = ToolControlSystem.LocalizedText;
using LocalizedEnums = ToolControlSystem.LocalizedEnums;

namespace ToolControlGUI.Tools
{
    public class MassToolStatusUpdateVM : AbstractMassToolEditVM
    {
        public MassToolStatusUpdateVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1) : base(editRequest, info, localDeviceId)
        {
        }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            // Every part of the tool change except the status list is passed as null.
            return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, deviceLocationId,new WcfToolChangeUpdate(target.Id, null, null, new[] {new WcfToolStatusUpdate(new WcfToolStatus { ToolID = target.Id, StatusID = mEditRequest.EditId }, mInfo.CurrentEmployee.Id) }, null, null, null, null, null));
        }

        private void InsertAdditionalLogEvents(List<IMassEditItem> massUpdates, int deviceId)
        {
            // Status IDs other than these two get no extra log entries.
            switch (mEditRequest.EditId)
            {
                case (int)ToolStatuses.NeedsConfirm:
                {
                    // The parent device is resolved once and shared by every item's log entry.
                    int overrideDeviceParentId = GetDeviceParentIdForLogging();

                    foreach (var u in massUpdates)
                    {
                        // This cast assumes every item was built by ConstructMassEditItem above.
                        var item = (MassEditItem<WcfToolChangeUpdate>)u;
                        // This replaces any existing IncludedEventLogs with a single-entry array.
                        item.Update.IncludedEventLogs = new[] { ToolConfirmationLogBuilder.RemoteClearNeedsConfirmStatus(null, u.HomeLocationId, overrideDeviceParentId, mInfo.CurrentEmployee.Id, item.Update.Id) };
                    }
                    break;
                }
                    
                case (int)ToolStatuses.NeedsVerification:
                {
                    int overrideDeviceParentId = GetDeviceParentIdForLogging();

                    foreach (var u in massUpdates)
                    {
                        var item = (MassEditItem<WcfToolChangeUpdate>)u;
                        item.Update.IncludedEventLogs = new[] { ToolConfirmationLogBuilder.RemoteClearNeedsVerificationStatus(null, u.HomeLocationId, overrideDeviceParentId, mInfo.CurrentEmployee.Id, item.Update.Id) };
                    }

                    break;
                }                    
            }
            
            // Finds the nearest ancestor of deviceId whose location type is non-moveable, searched
            // within mLocations. It returns -1 when there is none.
            int GetDeviceParentIdForLogging()
            {
                int? closestDevice = mLocationTree.GetAncestorForType(
                    deviceId,
                    LocationTreeDb.GetNonMoveableLocationTypes(),
                    mLocations);

                return closestDevice ?? -1;
            }
        }

        protected override string GetUserPromptToConfirm()
        {
            WcfStatusType statusType;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                statusType = new WcfStatusTypeGetter(connection).GetByPrimaryKey(mEditRequest.EditId);
                // An unknown status ID throws here instead of producing a prompt with an empty
                // name.
                if (statusType == null)
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.MassToolStatusUpdateVM_GetUserPromptToConfirm, $"status type {mEditRequest.EditId} not found"));
                }
            }

            // The base prompt is appended with no separator, for example "Clear" + " " + the
            // status display name + the base text.
            return $"{LocalizedText.GUIStrings.Clear} {statusType.DisplayName}{base.GetUserPromptToConfirm()}";
        }

        protected override string GetAdditionalPromptString()
        {
            switch (mEditRequest.EditId)
            {
                case (int)ToolStatuses.NeedsConfirm:
                    // mToolCount is shown in brackets, for example "(12 Tools)" when twelve tools
                    // are selected.
                    return $"{LocalizedText.GUIStrings.Warning}\n" +
                           $"{LocalizedText.GUIStrings.OverrideConfirmPrompt} {LocalizedEnums.EnumStrings.ToolStatuses_NeedsConfirm} ({mToolCount} {LocalizedText.GUIStrings.Tools}).\n" +
                           $"{LocalizedText.GUIStrings.NotRecommended}";

                case (int)ToolStatuses.NeedsVerification:
                    return $"{LocalizedText.GUIStrings.Warning}\n" +
                           $"{LocalizedText.GUIStrings.OverrideConfirmPrompt} {LocalizedEnums.EnumStrings.ToolStatuses_NeedsVerification} ({mToolCount} {LocalizedText.GUIStrings.Tools}).\n" +
                           $"{LocalizedText.GUIStrings.NotRecommended}";

                default:
                    return null;
            }
        }

        protected override void SendUpdate(int deviceLocationId, System.Collections.Generic.List<IMassEditItem> updates)
        {
            // A location of -1 means the tools are not at a device; the user is told to move them
            // to one.
            if (deviceLocationId == -1)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.NeedsLocationForTools, ConditionLocations.MassToolStatusUpdateVM_DoUpdate, LocalizedText.GUIStrings.MoveToolsToDevice));
            }

            // The logs are attached before the update list is projected, because the same update
            // objects carry them.
            InsertAdditionalLogEvents(updates, deviceLocationId);
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates.Select(u => ((MassEditItem<WcfToolChangeUpdate>)u).Update).ToList(), deviceLocationId, mLocalDeviceId);            
        }
    }
}
