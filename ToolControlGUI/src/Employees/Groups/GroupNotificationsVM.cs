/*
 * Adapts the shared notifications editor to groups. Notifications are loaded for the selected
 * group. New ones are addressed to that group instead of an employee, start from the current
 * location and have no email or text events chosen. The two condition-location properties tie edit
 * and delete errors to group-specific locations.
 */
using ToolControlDatabase.Update;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Collections.Generic;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupNotificationsVM : AbstractNotificationsVM
    {
        protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; } = ConditionLocations.GroupEditEditNotificationConfirm;
        protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; } = ConditionLocations.GroupEditDeleteNotificationCommand;

        public GroupNotificationsVM(IDisplayManagerInfo info) : base(info)
        {
        }

        protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb)
        {
            return notificationsDb.GetForGroup(SelectedId);
        }

        protected override void AddNotificationCommandExecute()
        {
            // Empty event arrays, not null, start the new notification with nothing selected;
            // ContinueAddNotification carries on from here.
            WcfNotificationUpdate newItem = new WcfNotificationUpdate()
            {
                SourceLocationId = mInfo.CurrentLocation.Id,
                DestEmployeeId = null,
                DestGroupId = SelectedId,
                EmailEvents = new ToolStatuses[0],
                TextEvents = new ToolStatuses[0]
            };
            ContinueAddNotification(newItem);
        }
    }
}
