/*
 * Combines a scheduled-reports editor and a notifications editor for the selected group behind one
 * sub-editor interface. Selection and creation are forwarded to both children, notifications
 * first. Either child's Changed event is raised again as this object's Changed. Show reflects
 * whether the GUI type supports editing subscriptions.
 */
using ToolControlDatabase.Getters;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlSystem.Enums;
using System;
using System.Data.Common;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupSubscriptionsVM : AdminClient.IObjectEditorSubUI
    {
        public ScheduledReportsVM ScheduledReportsEditor { get; }
        public AbstractNotificationsVM NotificationsEditor { get; }

        public bool Show { get; }

        public GroupSubscriptionsVM(IDisplayManagerInfo info)
        {
            Show = info.GuiType.SupportsSubscriptionEdit(); 
            // The filter lambda limits the reports to those whose destination is the given group
            // id.
            ScheduledReportsEditor = new ScheduledReportsVM(info, (getter, dbConnection, sId) => getter.FilterByDestinationGroupId(sId), ConditionLocations.GroupEditEditScheduledReportConfirm);
            ScheduledReportsEditor.Changed += OnChildEditorChanged;
            NotificationsEditor = new GroupNotificationsVM(info);
            NotificationsEditor.Changed += OnChildEditorChanged;
        }

        /// <summary>
        /// The handlers are detached before the children are disposed, so this object stops
        /// forwarding their Changed events first.
        /// </summary>
        public void Dispose()
        {
            ScheduledReportsEditor.Changed -= OnChildEditorChanged;
            NotificationsEditor.Changed -= OnChildEditorChanged;

            ScheduledReportsEditor.Dispose();
            NotificationsEditor.Dispose();
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        private void OnChildEditorChanged()
        {
            Changed?.Invoke();
        }

        /// <summary>
        /// The permissions array is passed unchanged to both children.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            NotificationsEditor.ChangeSelection(id, permissions);
            ScheduledReportsEditor.ChangeSelection(id, permissions);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            NotificationsEditor.CreateNew(locationId, permissions);
            ScheduledReportsEditor.CreateNew(locationId, permissions);
        }
    }
}
