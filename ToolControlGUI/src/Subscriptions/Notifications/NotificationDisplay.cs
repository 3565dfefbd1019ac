/*
 * Read-only row model for one notification, built from a WcfNotificationUpdate plus an open
 * connection. The constructor turns the source location, destination employee and group ids into
 * display names. It copies the alert flags and turns the email and text status arrays into
 * newline-separated localized names. GetHotLinkOptions offers jump links to the related employee,
 * group and location, and only when a single row is selected.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class NotificationDisplay : NotifyPropertyChangedBase, IScreenObject, I_IdObject, IHotLinkListProvider
    {
        private WcfNotificationUpdate mOriginalNotification;

        /// <summary>
        /// The constructor assigns the backing field directly, so building a row raises no change
        /// event. Only a later set notifies.
        /// </summary>
        public WcfNotificationUpdate OriginalNotification
        {
            get { return mOriginalNotification; }
            set
            {
                mOriginalNotification = value;
                OnPropertyChanged();
            }
        }
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string SourceLocation { get; set; }
        public string EmployeeName { get; set; }
        public string GroupName { get; set; }
        public bool EmailAllStatuses { get; set; }
        public bool EmailAlerts { get; set; }
        public string EmailEvents { get; set; }
        public bool TextAllStatuses { get; set; }
        public bool TextAlerts { get; set; }
        public string TextEvents { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays false unless a caller assigns it.
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// The connection must already be open; all getters share it. A null destination id leaves
        /// the matching name null instead of querying.
        /// </summary>
        public NotificationDisplay(WcfNotificationUpdate notification, DbConnection connection)
        {
            WcfLocationGetter locationGetter = new WcfLocationGetter(connection);
            WcfEmployeeGetter employeeGetter = new WcfEmployeeGetter(connection);
            WcfGroupGetter groupGetter = new WcfGroupGetter(connection);
            mOriginalNotification = notification;

            SourceLocation = locationGetter.GetByPrimaryKey(notification.SourceLocationId).DisplayName;
            EmployeeName = notification.DestEmployeeId == null ? null : employeeGetter.GetByPrimaryKey(notification.DestEmployeeId.GetValueOrDefault()).DisplayName;
            GroupName = notification.DestGroupId == null ? null : groupGetter.GetByPrimaryKey(notification.DestGroupId.GetValueOrDefault()).DisplayName;

            EmailAllStatuses = notification.EmailAllStatuses;
            EmailAlerts = notification.EmailAlerts;
            EmailEvents = LocalizeStatusToString(notification.EmailEvents, connection);
            TextAllStatuses = notification.TextAllStatuses;
            TextAlerts = notification.TextAlerts;
            TextEvents = LocalizeStatusToString(notification.TextEvents, connection);
        }

        /// <summary>
        /// Reads every status type on each call, so one row construction reads them twice. Each
        /// status is matched by its integer value against the type Id, and the NameTexts are joined
        /// with newlines. For example, two statuses give "nameA\nnameB". A null or empty array
        /// gives an empty string, and a status with no matching type makes First throw.
        /// </summary>
        private static string LocalizeStatusToString(ToolStatuses[] statuses, DbConnection connection)
        {
            var statusList = new WcfStatusTypeGetter(connection).GetAll();
            if (statuses != null && statuses.Length > 0)
            {
                return string.Join("\n", statuses.Select(st => statusList.Where(x => x.Id == (int) st).First().NameText));
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Multi-selection gets an empty list. A single selection adds the employee and group links
        /// only when those ids are set, and always adds the source location link, passing its id in
        /// two arguments.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var optionsList = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                if (OriginalNotification.DestEmployeeId != null)
                {
                    optionsList.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, OriginalNotification.DestEmployeeId.GetValueOrDefault()));
                }

                if (OriginalNotification.DestGroupId != null)
                {
                    optionsList.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Group, OriginalNotification.DestGroupId.GetValueOrDefault()));
                }

                optionsList.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, OriginalNotification.SourceLocationId, OriginalNotification.SourceLocationId));
            }
            return optionsList;
        }
    }
}
