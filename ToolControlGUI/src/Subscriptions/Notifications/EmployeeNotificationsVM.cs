/*
 * Lists and adds notifications for one employee, where the base class's SelectedId is that
 * employee's id. Fetching returns the notifications whose destination is that employee. Adding
 * first opens a location tree picker, starting at the current location and filtered by the
 * source-search permission. The picked location becomes the source of a new employee-only
 * notification that is handed to the base class to continue.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Locations;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class EmployeeNotificationsVM : AbstractNotificationsVM
    {
        /// <summary>
        /// These ConditionLocations values are the ones the base class uses for its edit-confirm
        /// and delete paths in this employee variant.
        /// </summary>
        protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; } =
            ConditionLocations.NotificationsVM_OnEditNotificationConfirm;

        protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; } =
            ConditionLocations.NotificationsVM_DeleteNotificationCommand_Execute;

        public EmployeeNotificationsVM(IDisplayManagerInfo info) : base(info)
        {
        }

        protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb)
        {
            return notificationsDb.GetForEmployee(SelectedId);
        }

        protected override void AddNotificationCommandExecute()
        {
            (new LocationTreePickerOverlayVM(mInfo, Permissions.Resources_ViewResourceAsSourceSearch, GUIStrings.LocationSource, mInfo.CurrentLocation.Id, SourceLocationSelected)).Launch();
        }

        /// <summary>
        /// A null pick, as on cancel, adds nothing. Otherwise the notification targets SelectedId
        /// with no group and empty email and text event lists.
        /// </summary>
        private void SourceLocationSelected(LocationTreeDisplay treeDisplay)
        {
            if (treeDisplay != null)
            {
                WcfNotificationUpdate notification = new WcfNotificationUpdate()
                {
                    SourceLocationId = treeDisplay.Id,
                    DestEmployeeId = SelectedId,
                    DestGroupId = null,
                    EmailEvents = new ToolStatuses[] { },
                    TextEvents = new ToolStatuses[] { },
                };

                ContinueAddNotification(notification);
            }
        }
    }
}
