/*
 * Groups a scheduled-reports editor and a notifications editor for an employee. It relays each
 * child's Changed event as its own and passes selection changes and new-item creation to both
 * children. Dispose detaches the relays before disposing the children.
 */
using System;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Subscriptions
{
    // ReSharper disable once InconsistentNaming
    public class EmployeeSubscriptionsVM : IObjectEditorSubUI, IDisposable
    {
        public ScheduledReportsVM ScheduledReportsEditor { get; }

        public AbstractNotificationsVM NotificationsEditor { get; }

        public bool Show { get; }

        public EmployeeSubscriptionsVM(IDisplayManagerInfo info)
        {
            Show = info.GuiType.SupportsSubscriptionEdit();
            // Reports are filtered to those received by the selected id; this filter does not use
            // the connection argument.
            ScheduledReportsEditor = new ScheduledReportsVM(info, (getter,dbConnection, sId) => getter.FilterByReceivingEmployeeId(sId), ConditionLocations.SubscriptionsScreen);
            ScheduledReportsEditor.Changed += OnChildEditorChanged;
            NotificationsEditor = new EmployeeNotificationsVM(info);
            NotificationsEditor.Changed += OnChildEditorChanged;
        }

        public void Dispose()
        {
            // The handlers are removed first so that nothing is relayed from a child that is being
            // disposed.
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

        public void ChangeSelection(int id, bool[] permissions)
        {
            // Notifications are updated before scheduled reports, and the same permissions array
            // is handed to both.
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
