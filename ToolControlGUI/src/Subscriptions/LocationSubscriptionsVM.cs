/*
 * Follows the same pattern as the employee subscriptions editor, but for a location. It pairs a
 * scheduled-reports editor with a location notifications editor, forwards both Changed events, and
 * passes selection and creation calls to both children.
 */
using System;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Subscriptions
{
    // ReSharper disable once InconsistentNaming
    public class LocationSubscriptionsVM : IObjectEditorSubUI, IDisposable
    {
        public ScheduledReportsVM ScheduledReportsEditor { get; }

        public AbstractNotificationsVM NotificationsEditor { get; }

        public bool Show { get; }

        public LocationSubscriptionsVM(IDisplayManagerInfo info)
        {
            // Shown only in the admin client, whereas the employee editor asks the GUI type
            // whether subscription editing is supported.
            Show = info.GuiType == GuiTypes.AdminClient;
            // Reports are filtered by the selected location including its descendants, and this
            // screen uses a different condition location from the employee screen.
            ScheduledReportsEditor = new ScheduledReportsVM(info, (getter, dbConnection, sId) => getter.FilterByLocationIncludeDescendants(sId), ConditionLocations.SubscriptionsScreenForLocations);
            ScheduledReportsEditor.Changed += OnChildEditorChanged;
            NotificationsEditor = new LocationsNotificationsVM(info);
            NotificationsEditor.Changed += OnChildEditorChanged;
        }

        public void Dispose()
        {
            // Detaching before Dispose keeps a disposing child from raising Changed through this
            // editor.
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
