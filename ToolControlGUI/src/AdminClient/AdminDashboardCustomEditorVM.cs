/*
 * Keeps the current GUI type's employee and location dashboard customizations in two fields, loads
 * them in the constructor and reloads them whenever a customizations-refreshed event arrives. The
 * edit commands publish a hot-link navigation to the dashboard tab. The remove commands send a
 * delete update through a customization updater and then publish an update event. Every command
 * action first checks for a service connection. The location commands depend on a permission read
 * once at construction, and callers must call Dispose to drop the event subscription.
 */
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Customizations;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Overlay for removing or editing the current user's and location's dashboard customizations.
    /// The save and selection members of the base editor are not supported here.
    /// </summary>
    public class AdminDashboardCustomEditorVM : AbstractMainEditorVM, IStandardOverlayContent, IDisposable
    {
        /// <summary>
        /// Holds the same object passed to the base constructor, which the constructor also reads
        /// through the base Info property.
        /// </summary>
        readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Each field may be null, and the remove commands stay disabled while their field is null.
        /// </summary>
        private WcfCustomization mEmployeeCustom;
        private WcfCustomization mLocationCustom;

        public event Action UpdateInfoRequested;

        /// <summary>
        /// Formats the title as the dashboard tab name, a colon, then the localized word for
        /// custom.
        /// </summary>
        public string Title { get; } = "{0}: {1}".Fmt(EnumStrings.HotLinkTargetTypes_DashboardTab, GUIStrings.Custom);

        /// <summary>
        /// Both flags are fixed at true because Finish and Cancel have nothing to save or roll
        /// back; every change goes to the service as soon as a command runs.
        /// </summary>
        public bool CanFinish { get; } = true;

        public bool CanCancel { get; } = true;

        /// <summary>
        /// Computed once from the GUI type, so it does not change while the overlay is open.
        /// </summary>
        public bool SupportsEmployeeCustomization { get; }

        public ICommand RemoveUserCustomizationCommand { get; }
        public ICommand EditUserCustomizationCommand { get; }

        public ICommand RemoveLocationCustomizationCommand { get; }
        public ICommand EditLocationCustomizationCommand { get; }
        /// <summary>
        /// Only Refresh takes this lock, so the two fields are replaced together.
        /// </summary>
        private object mRefreshLock = new object();
        public AdminDashboardCustomEditorVM(IDisplayManagerInfo info) 
            : base(info, 0, true)
        {
            mInfo = info;

            SupportsEmployeeCustomization = CustomizationManager.SupportsEmployeeCustomization(info.GuiType);

            // The location permission is checked once at the root location; it is not rechecked
            // while the overlay stays open.
            var canEditLocation = false;

            // The connection is opened only for the permission query and is closed when the using
            // block ends.
            using (var db = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                db.Open();
                canEditLocation = new LocationTreeDb(db).PermissionCheck(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID, Permissions.LocationEmployeesEditCustom);
            }
            
            // Loads both customizations before the command delegates are built and before the
            // refresh subscription, so the first CanExecute checks see loaded values.
            Refresh();

            // Stays enabled even when mEmployeeCustom is null; editing then opens the dashboard
            // tab with ID -1.
            EditUserCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.AdminDashboardCustom_EditUserDashboardCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => EditUserCustomizationCommandExecute()
            };

            EditLocationCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.AdminDashboardCustom_EditLocationDashboardCommand)
            {
                CanExecuteDelegate = x => canEditLocation,
                ExecuteDelegate = x => EditLocationCustomizationCommandExecute()
            };

            RemoveUserCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.AdminDashboardCustom_RemoveUserDashboardCommand)
            {
                CanExecuteDelegate = x => mEmployeeCustom != null,
                ExecuteDelegate = x => RemoveUserCustomizationCommandExecute()
            };

            // Needs both the location permission and an existing location customization.
            RemoveLocationCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.AdminDashboardCustom_RemoveLocationDashboardCommand)
            {
                CanExecuteDelegate = x => canEditLocation && mLocationCustom != null,
                ExecuteDelegate = x => RemoveLocationCustomizationCommandExecute()
            };
            // Runs on a background thread, so Refresh takes mRefreshLock to keep both
            // customizations read as a pair.
            mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Subscribe(OnCustomizationsRefreshed, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            // Unsubscribes before base disposal so a later refresh event cannot reach a disposed
            // instance.
            mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Unsubscribe(OnCustomizationsRefreshed);
            base.Dispose();
        }

        private void OnCustomizationsRefreshed(object a)
        {
            Log.Write("Customizations refreshed ... refreshing");
            Refresh();
        }

        private void Refresh()
        {
            lock (mRefreshLock)
            {
                // The true argument fetches the employee dashboard and false fetches the location
                // dashboard.
                mEmployeeCustom = mInfo.CustomizationOptions.GetTargetSerializedDashboard(mInfo.GuiType, true);
                mLocationCustom = mInfo.CustomizationOptions.GetTargetSerializedDashboard(mInfo.GuiType, false);
            }
        }
        /// <summary>
        /// Shows a message overlay and returns false when there is no service connection, so no
        /// update or navigation is attempted offline.
        /// </summary>
        private bool HasServiceConnectionCheck()
        {
            // A null ServiceInterface is treated as having no service connection.
            if(mInfo.ServiceInterface == null)
            {
                var message = GUIStrings.ServiceConnectionRequired;
                // Passes null as the third argument, so nothing runs after the message closes.
                var options = new MessageOverlayVM(message, mInfo, null);
                options.Launch();
                return false;
            }
            return true;
        }

        private void RemoveUserCustomizationCommandExecute()
        {
            if (mEmployeeCustom != null && HasServiceConnectionCheck())
            {
                // Sending the existing customization with Delete set asks the service to remove
                // that record instead of saving it.
                var update = new WcfCustomizationUpdate() { Customization = mEmployeeCustom, Delete = true };
                SendUpdateToService(update);
                // Cleared locally right away so the remove command disables before the refreshed
                // customizations arrive.
                mEmployeeCustom = null;
            }
        }

        private void SendUpdateToService(WcfCustomizationUpdate update)
        {
            // The updater wraps a single update and sends it using the display manager info.
            var dashUpdater = new CustomizationGuiUpdater(update);
            dashUpdater.SendUpdateToService(mInfo);
            // Publishes -1 as the payload, meaning no specific customization ID.
            mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Publish(-1);
        }

        private void EditUserCustomizationCommandExecute()
        {
            // Passes -1 when the user has no customization yet, so the dashboard tab opens without
            // an existing layout.
            if (HasServiceConnectionCheck())
                mInfo.EventManager.GetEvent<HotLinkRequestEvent>().Publish(new HotLinkNavigationInfo(mEmployeeCustom?.ID ?? -1, HotLinkTargetTypes.DashboardTab, $"employee dashboard edit"));
        }

        /// <summary>
        /// Follows the same steps as the user removal, including the local clear that disables the
        /// remove command.
        /// </summary>
        private void RemoveLocationCustomizationCommandExecute()
        {
            if (mLocationCustom != null && HasServiceConnectionCheck())
            {
                var update = new WcfCustomizationUpdate() { Customization = mLocationCustom, Delete = true };
                SendUpdateToService(update);
                mLocationCustom = null;
            }
        }

        private void EditLocationCustomizationCommandExecute()
        {
            // The extra argument 1 is the only difference from the employee edit navigation.
            if (HasServiceConnectionCheck())
                mInfo.EventManager.GetEvent<HotLinkRequestEvent>().Publish(new HotLinkNavigationInfo(mLocationCustom?.ID ?? -1, HotLinkTargetTypes.DashboardTab, $"location dashboard edit", 1));
        }

        /// <summary>
        /// This overlay never creates or selects items, so the base editor hooks below throw if
        /// they are called.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new System.NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new System.NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Always returns true, so the overlay closes at once; the commands have already sent any
        /// changes.
        /// </summary>
        public bool FinishRequest()
        {
            return true;
        }

        /// <summary>
        /// Also returns true, because no edits are kept in this view model that cancelling could
        /// roll back.
        /// </summary>
        public bool CancelRequest()
        {
            return true;
        }
    }
}
