/*
 * Lists and adds notifications whose source is one location, where the base class's SelectedId is
 * a location id. NotificationLocation holds the loaded WcfLocation for that id. It is set in the
 * constructor and reloaded on every ChangeSelection, so the add dialog always opens with the
 * currently selected location as its source. Adding is allowed only when the current employee
 * passes the source-search permission check on that location.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase;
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
    public class LocationsNotificationsVM : AbstractNotificationsVM
    {
        protected override ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; } =
            ConditionLocations.NotificationsVM_OnEditNotificationConfirm_2;

        protected override ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; } =
            ConditionLocations.NotificationsVM_DeleteNotificationCommand_Execute_2;

        public LocationsNotificationsVM(IDisplayManagerInfo info) : base(info)
        {
            mInfo = info;
            // Loads the location for whatever SelectedId the base constructor left. Each database
            // use here opens and disposes its own connection.
            using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                NotificationLocation = new WcfLocationGetter(connection).GetByPrimaryKey(SelectedId);
            }
        }

        protected override List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb)
        {
            return notificationsDb.GetForSourceLocation(SelectedId);
        }

        /// <summary>
        /// OnAddNotificationConfirm receives the dialog's result, and NotificationLocation fixes
        /// the dialog's source location and the lists it shows.
        /// </summary>
        protected override void AddNotificationCommandExecute()
        {
            (new AddNotificationVM(mInfo, OnAddNotificationConfirm, NotificationLocation)).Launch();
        }

        /// <summary>
        /// Runs a database query on every evaluation, opening a new connection each time.
        /// </summary>
        protected override bool CanAddNotificationCommandExecute()
        {
            bool isAllowed;
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                LocationTreeDb locTreeDb = new LocationTreeDb(connection);
                isAllowed = locTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, SelectedId, Permissions.Resources_ViewResourceAsSourceSearch);
            }
            return isAllowed;
        }

        /// <summary>
        /// The location is reloaded before base.ChangeSelection runs, so NotificationLocation
        /// already matches the new id when the base class handles the selection.
        /// </summary>
        public override void ChangeSelection(int id, bool[] permissions)
        {
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                NotificationLocation = new WcfLocationGetter(connection).GetByPrimaryKey(id);
            }
            base.ChangeSelection(id, permissions);
        }
    }
}
