/*
 * Base view model for a filtered grid of notifications, where each subclass chooses which
 * notifications to list and where errors are reported. A notification event, a selection change or
 * CreateNew triggers a reload. The reload runs the subclass query against the database, wraps each
 * row in a NotificationDisplay with its own edit permission, rereads the SMTP settings, and builds
 * a new collection view on the UI thread with the filter applied. Add and edit both end in
 * EditNotificationVM, whose confirm callback validates the update and sends it to the service;
 * delete sends a flagged update the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public abstract class AbstractNotificationsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        /// <summary>
        /// Replaced with a new source on every reload rather than updated in place; Notifications
        /// is its view.
        /// </summary>
        protected CollectionViewSource mNotificationsCollection;
        private NotificationDisplay mSelectedNotification;
        private SmtpParameters mEmailParameters;

        public int SelectedId { get; private set; }
        public ICommand AddNotificationCommand { get; }
        public ICommand EditNotificationCommand { get; }
        public ICommand DeleteNotificationCommand { get; }

        /// <summary>
        /// Null until the first reload, which is why OnFilterRefresh uses a null check.
        /// </summary>
        public ICollectionView Notifications { get; private set; }

        public NotificationDisplay SelectedNotification
        {
            get { return mSelectedNotification; }
            set
            {
                mSelectedNotification = value;
                OnPropertyChanged(nameof(SelectedNotification));
            }
        }

        public SmtpParameters EmailParameters
        {
            get { return mEmailParameters; }
            set
            {
                if (value != mEmailParameters)
                {
                    mEmailParameters = value;
                    OnPropertyChanged(nameof(EmailParameters));
                }
            }
        }

        public WcfLocation NotificationLocation { get; set; }


        public AbstractNotificationsVM(IDisplayManagerInfo info) : base(info)
        {
            // Handlers run on a background thread, so UI work is marshalled later.
            // keepSubscriberReferenceAlive holds the handlers strongly, so only the Unsubscribe
            // calls in Dispose release this view model from the events.
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, keepSubscriberReferenceAlive: true);
            mInfo.EventManager.GetEvent<NotificationUpdateEvent>().Subscribe(OnNotificationUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, keepSubscriberReferenceAlive: true);

            AddNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_Notifications_AddNotificationCommandExecute, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanAddNotificationCommandExecute(),
                ExecuteDelegate = x => AddNotificationCommandExecute()
            };

            // The command parameter is cast to NotificationDisplay and dereferenced, so the
            // binding must pass the selected row.
            EditNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_Notifications_EditNotificationCommandExecute, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanEditNotificationCommandExecute(),
                ExecuteDelegate = x => EditNotificationCommandExecute((NotificationDisplay)x)
            };

            // Reads the subclass's abstract location from the base constructor, before the
            // subclass constructor body runs, so an override must not depend on subclass fields
            // set there.
            DeleteNotificationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocation_DeleteNotificationCommandExecute, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanDeleteNotificationCommandExecute(),
                ExecuteDelegate = x => DeleteNotificationCommandExecute()
            };

        }

        /// <summary>
        /// Subclasses supply the condition locations for error reporting, the add flow, and the
        /// query that decides which notifications the grid lists.
        /// </summary>
        protected abstract ConditionLocations ConditionLocation_OnEditNotificationConfirm { get; }
        protected abstract ConditionLocations ConditionLocation_DeleteNotificationCommandExecute { get; }
        protected abstract void AddNotificationCommandExecute();
        protected abstract List<WcfNotificationUpdate> GetNotificationUpdates(NotificationsDb notificationsDb);


        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);
            mInfo.EventManager.GetEvent<NotificationUpdateEvent>().Unsubscribe(OnNotificationUpdated);
            base.Dispose();
        }

        protected override void OnFilterRefresh()
        {
            Notifications?.RefreshOnUIThread(isAsync: false);
        }

        /// <summary>
        /// Opens a database connection on every CanExecute query; returns true only when the
        /// current employee holds ManageNotifications, checked without a location.
        /// </summary>
        protected virtual bool CanAddNotificationCommandExecute()
        {
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var locationDb = new LocationTreeDb(connection);
                var permission = locationDb.PermissionCheck(mInfo.CurrentEmployee.Id, Permissions.ManageNotifications);
                return permission;
            }
        }

        /// <summary>
        /// Edit and delete are both enabled only by a selected row whose CanEdit was set during the
        /// last reload.
        /// </summary>
        private bool CanEditNotificationCommandExecute()
        {
            if (SelectedNotification == null)
            {
                return false;
            }

            return SelectedNotification.CanEdit;
        }

        private void EditNotificationCommandExecute(NotificationDisplay notification)
        {
            new EditNotificationVM(mInfo, OnEditNotificationConfirm, notification.OriginalNotification).Launch();
        }

        private bool CanDeleteNotificationCommandExecute()
        {
            if (SelectedNotification == null)
            {
                return false;
            }
            return SelectedNotification.CanEdit;
        }

        /// <summary>
        /// Rechecks CanEdit because this method is public and can run without the command. The grid
        /// is not reloaded here; that happens on the next notification event, selection change or
        /// CreateNew.
        /// </summary>
        public void DeleteNotificationCommandExecute()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_DeleteNotificationCommandExecute, mInfo, () =>
            {

                if (!SelectedNotification.CanEdit)
                {
                    return;
                }

                // Marks the row's original update with Delete and sends it through the same
                // NotificationGuiUpdater path as add and edit.
                WcfNotificationUpdate update = SelectedNotification.OriginalNotification;
                update.Delete = true;
                var gui = new NotificationGuiUpdater(update);
                gui.SendUpdateToService(mInfo);
                new MessageOverlayVM(GUIStrings.SubscriptionDeleted, mInfo).Launch();
            });
        }


        protected void OnAddNotificationConfirm(WcfNotificationUpdate update)
        {
            if (update != null)
            {
                ContinueAddNotification(update);
            }
        }

        /// <summary>
        /// Looks for a notification with the same source and destination. If one exists, the user
        /// is asked, and answering yes opens the editor on the existing notification, not on the
        /// new update.
        /// </summary>
        protected void ContinueAddNotification(WcfNotificationUpdate update)
        {
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var notificationsDb = new NotificationsDb(connection);
                var existing = notificationsDb.GetForSourceAndDestination(update);
                if (existing == null)
                {
                    new EditNotificationVM(mInfo, OnEditNotificationConfirm, update).Launch();
                }
                else
                {
                    new DialogOverlayVM(GUIStrings.ExistingNotification, mInfo, x => UpdateOnTrue(x, existing)).Launch();
                }
            }
        }

        private void UpdateOnTrue(bool answer, WcfNotificationUpdate update)
        {
            if (answer)
            {
                new EditNotificationVM(mInfo, OnEditNotificationConfirm, update).Launch();
            }
        }

        /// <summary>
        /// Validation errors are thrown inside ExceptionDisplayHandler with the subclass's
        /// location, so nothing is sent to the service unless the error list is empty. Add and edit
        /// end with the same success message.
        /// </summary>
        protected void OnEditNotificationConfirm(WcfNotificationUpdate update)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_OnEditNotificationConfirm, mInfo, () =>
            {
                var errors = new List<ValidationError>();
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    errors = WcfNotificationUpdateValidator.Validate(update, connection, false);
                }

                if (errors.Count > 0)
                {
                    throw new ToolControlValidationException(ConditionLocation_OnEditNotificationConfirm, errors);
                }

                var gui = new NotificationGuiUpdater(update);
                gui.SendUpdateToService(mInfo);

                new MessageOverlayVM(GUIStrings.NotificationAddedSuccessfully, mInfo).Launch();
            });
        }

        /// <summary>
        /// The update's contents are ignored; the whole list is reloaded.
        /// </summary>
        protected void OnNotificationUpdated(WcfNotificationUpdate update)
        {
            RefreshNotificationDisplay();
        }

        private void OnServiceParametersUpdated(WcfServiceParameters parameters)
        {
            // Runs on the event's background thread and only updates EmailParameters; the grid is
            // not reloaded.
            EmailParameters = parameters.SmtpParams;
        }

        private void RefreshNotificationDisplay()
        {
            UpdateNotificationCollectionView();
        }
        /// <summary>
        /// Database work runs on the calling thread and must finish inside the using block, since
        /// each NotificationDisplay is built with the open connection. E.g. three rows mean three
        /// PermissionCheck calls, each against that row's source location.
        /// </summary>
        private void UpdateNotificationCollectionView()
        {
            List<NotificationDisplay> notificationObjects;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var notificationUpdates = GetNotificationUpdates(new NotificationsDb(dbConnection));
                notificationObjects = notificationUpdates.Select(x => new NotificationDisplay(x, dbConnection)).ToList();

                var locationDb = new LocationTreeDb(dbConnection);
                foreach (var notificationDisplay in notificationObjects)
                {
                    notificationDisplay.CanEdit = locationDb.PermissionCheck(mInfo.CurrentEmployee.Id, notificationDisplay.OriginalNotification.SourceLocationId, Permissions.ManageNotifications);
                }
                var db = new ServiceParametersDb(dbConnection);
                EmailParameters = db.GetServiceParameters().SmtpParams;
            }


            // The CollectionViewSource is created on the UI thread because WPF views are tied to
            // the thread that created them.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mNotificationsCollection = new CollectionViewSource
                {
                    Source = notificationObjects
                };

                Notifications = mNotificationsCollection.View;
                Notifications.Filter = FilterPredicate;

                // Notifications has no notifying setter, so the change is raised by hand.
                OnPropertyChanged("Notifications");
            });
        }


        public event Action Changed;
        public event Action ConflictingUpdate;
        /// <summary>
        /// A null permissions array is ignored without changing SelectedId; otherwise the id is
        /// stored and the list reloaded.
        /// </summary>
        public virtual void ChangeSelection(int id, bool[] permissions)
        {
            if (permissions == null)
            {
                return;
            }
            SelectedId = id;
            RefreshNotificationDisplay();
        }

        /// <summary>
        /// Both arguments are ignored; only the list is reloaded.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshNotificationDisplay();
        }
    }
}
