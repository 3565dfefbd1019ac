/*
 * Serves as both controller and view model for administration mode. It creates each tab's manager
 * from the shared device info only when that tab first needs it, tracks which tab manager is
 * current, and derives LocalModeEnabled from the device and current locations whenever the current
 * location changes. On construction it shows a login overlay if a service interface exists; a
 * cancelled login leads to Exit. Exit disposes whichever tab managers were created, drops the
 * location subscription, resets the current location and then runs the caller's exit callback.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Data.Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.EmployeeAccess;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.Locations;
using Common;
using MigrationLegacy;
using ToolControlGUI.History;
using ToolControlGUI.AdminClient;
using System.Windows.Input;
using System.Windows.Controls;
using ToolControlSystem;
using ToolControlDevice;
using ToolControlGUI.Reports;
using ToolControlSystem.DisplayClasses;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// This class is both a Manager and View Model
    /// </summary>
    public class AdminModeManager : Common.NotifyPropertyChangedBase, IToolCribScreenManager
    {
        #region local variables

        private MasterToolsManager mMasterToolsManager = null;

        private LocationsManager mLocationsManager = null;

        private EmployeesManager mEmployeesManager = null;

        private GroupsManager mGroupsManager = null;

        private HistoryVM mHistoryManager = null;

        private ReportsManager mReportsManager = null;

        /// <summary>
        /// Mirrored onto the current tab manager by the IsSelected setter, and handed to a newly
        /// chosen manager by the CurrentScreenManager setter.
        /// </summary>
        private bool mIsSelected;

        private bool mLocalModeEnabled;

        /// <summary>
        /// Set from the view as tabs change; null when no tab screen is active, for example after
        /// choosing the exit tab.
        /// </summary>
        private IAdminTabItem mCurrentScreenManager;
        #endregion

        #region Public Properties

        public IDeviceInfo Info { get; }
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                // The value is stored even when no tab manager is current, so a manager chosen
                // later still picks it up through CurrentScreenManager.
                mIsSelected = value;
                if(mCurrentScreenManager != null)
                {
                    mCurrentScreenManager.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Invoked as the last step of Exit; it may be null, in which case Exit just finishes its
        /// cleanup.
        /// </summary>
        public Action mExitCallback;

        public ICommand UpdateCurrentLocationCommand { get; }
        public TabItem SelectedTabItem { get; set; }

        public string Instructions
        {
            get
            {
                return GUIStrings.AdministrationMode;
            }
        }

        public bool LocalModeEnabled
        {
            get
            {
                return mLocalModeEnabled;
            }
            set
            {
                if (value != mLocalModeEnabled)
                {
                    mLocalModeEnabled = value;
                    OnPropertyChanged(nameof(LocalModeEnabled));
                }
            }
        }
        public IAdminTabItem CurrentScreenManager
        {
            get
            {
                return mCurrentScreenManager;
            }
            set
            {
                // Only a real change touches the managers: the outgoing one is deselected and the
                // incoming one takes this manager's current IsSelected, so at most one tab manager
                // stays selected.
                if (mCurrentScreenManager != value)
                {
                    if (mCurrentScreenManager != null)
                    {
                        mCurrentScreenManager.IsSelected = false;
                    }
                    mCurrentScreenManager = value;
                    if (mCurrentScreenManager != null)
                    {
                        mCurrentScreenManager.IsSelected = IsSelected;
                    }
                }
            }
        }
        /// <summary>
        /// Each tab manager property below builds its manager from Info on first read and then
        /// returns the same instance until Exit disposes it and clears the field.
        /// </summary>
        public MasterToolsManager MasterToolsManager
        {
            get
            {
                if (mMasterToolsManager == null)
                {
                    mMasterToolsManager = new MasterToolsManager(Info);
                }
                return mMasterToolsManager;
            }
        }

        public LocationsManager LocationsManager
        {
            get
            {
                if (mLocationsManager == null)
                {
                    mLocationsManager = new LocationsManager(Info);
                }
                return mLocationsManager;
            }
        }

        public EmployeesManager EmployeesManager
        {
            get
            {
                if (mEmployeesManager == null)
                {
                    mEmployeesManager = new EmployeesManager(Info);
                }
                return mEmployeesManager;
            }
        }

        public GroupsManager GroupsManager
        {
            get
            {
                if (mGroupsManager == null)
                {
                    mGroupsManager = new GroupsManager(Info);
                }
                return mGroupsManager;
            }
        }

        public HistoryVM HistoryManager
        {
            get
            {
                if (mHistoryManager == null)
                {
                    mHistoryManager = new HistoryVM(Info);
                }
                return mHistoryManager;
            }
        }

        public ReportsManager ReportsManager
        {
            get
            {
                if (mReportsManager == null)
                {
                    mReportsManager = new ReportsManager(Info);
                }
                return mReportsManager;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Constructor for Administration Mode
        /// </summary>
        /// <param name="info"></param>
        /// <param name="exitCallback"></param>
        public AdminModeManager(IDeviceInfo info, Action exitCallback)
        {
            Info = info;
            mExitCallback = exitCallback;
            UpdateCurrentLocationCommand = new SimpleCommand()
            {
                ExecuteDelegate = x => ExecuteUpdateCurrentLocation(),
                CanExecuteDelegate = x => CanExecuteUpdateCurrentLocation()
            };
            // Handlers run on the UI thread, and the final true keeps a strong reference to this
            // subscriber, so the Unsubscribe in Exit is what releases it.
            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdated,
                                                Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread, true);
            // Computes LocalModeEnabled once now, since the event only fires on later changes; the
            // handler ignores its argument, so passing null is fine.
            OnCurrentLocationUpdated(null);
            // With no service interface, admin mode opens without a login overlay.
            if (Info.ServiceInterface != null)
            {
                ShowLogIn();
            }
        }

        #endregion
        #region public methods
        /// <summary>
        /// Only managers that were actually created are disposed, and each field is nulled so a
        /// later property read would build a fresh one.
        /// </summary>
        public void Exit()
        {
            if (mMasterToolsManager != null)
            {
                mMasterToolsManager.Dispose();
                mMasterToolsManager = null;
            }
            if (mEmployeesManager != null)
            {
                mEmployeesManager.Dispose();
                mEmployeesManager = null;
            }
            if (mLocationsManager != null)
            {
                mLocationsManager.Dispose();
                mLocationsManager = null;
            }
            if (mGroupsManager != null)
            {
                mGroupsManager.Dispose();
                mGroupsManager = null;
            }
            if (mHistoryManager != null)
            {
                mHistoryManager.Dispose();
                mHistoryManager = null;
            }
            if (mReportsManager != null)
            {
                mReportsManager.Dispose();
                mReportsManager = null;
            }
            // The subscription is dropped before the location reset, so this manager's handler no
            // longer runs for any location event that follows.
            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdated);
            Info.UpdateCurrentLocation(null);
            mExitCallback?.Invoke();
        }
        /// <summary>
        /// True only when the selected tab's content has an IAdminTabItem data context reporting
        /// IsChanged; no tab, no content or another data context all give false.
        /// </summary>
        public bool AreThereUnsavedChanges()
        {
            TabItem tab = SelectedTabItem;
            if (SelectedTabItem != null)
            {
                FrameworkElement element = tab.Content as FrameworkElement;
                IAdminTabItem tabItem = element?.DataContext as IAdminTabItem;
                return tabItem?.IsChanged == true;
            }
            return false;
        }
        #endregion
        #region private methods

        /// <summary>
        /// Updates the local location information
        /// </summary>
        /// <param name="location"></param>
        private void OnCurrentLocationUpdated(WcfLocation location)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // Runs IsDescendant for the pair device location id, current location id, and the
                // result drives LocalModeEnabled, which raises PropertyChanged only when the value
                // actually flips.
                LocalModeEnabled = new LocationTreeDb(conn).IsDescendant(new WcfIdRelation()
                {
                    Id1 = Info.DeviceLocation.Id,
                    Id2 = Info.CurrentLocation.Id
                });
            }

        }

        /// <summary>
        /// Shows the login overlay, if appropriate
        /// </summary>
        private void ShowLogIn()
        {
            AuthenticationMode authType;
            // The authentication mode is read from the service parameters stored in the database,
            // and the connection is closed before the overlay is published.
            using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                AuthenticationParameters auth = new ServiceParametersDb(conn).GetAuthenticationParams();
                authType = auth.Mode;
            }
            // The overlay is pre-filled with the current employee's user name and reports back
            // through LogInCallback.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new LoginOverlayVM(
                Info,
                x => LogInCallback(x),
                Info.CurrentEmployee.UserName,
                mode: authType));
        }

        /// <summary>
        /// Invoked by the login overlay with the user name, or with an empty one if the login was cancelled
        /// </summary>
        /// <param name="userName"></param>
        private void LogInCallback(string userName)
        {
            // Null, empty and whitespace-only names all count as a cancelled login.
            if(string.IsNullOrWhiteSpace(userName))
            {
                Log.Write($"Login cancelled, leaving admin mode");
                // Play the cancel sound, we are exiting admin mode
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LoginCancelled, null, SoundInfo.PlayOptions.Once));
                Exit();
                return;
            }
            Log.Write($"Logging in username {userName}");
        }
        #endregion
        #region location

        private void ExecuteUpdateCurrentLocation()
        {
            // Opens the location picker starting at the current location; the chosen node comes
            // back through OnNewLocationPicked.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new LocationTreePickerOverlayVM(
                Info,
                GUIStrings.SelectHomeLocation,
                Info.CurrentLocation.Id,
                x => OnNewLocationPicked(x)));
        }
        /// <summary>
        /// Changing location is blocked while the active tab has unsaved changes; with no active
        /// tab it is always allowed.
        /// </summary>
        private bool CanExecuteUpdateCurrentLocation()
        {
            if (CurrentScreenManager == null) return true;
            return !CurrentScreenManager.IsChanged;
        }

        private void OnNewLocationPicked(LocationTreeDisplay obj)
        {
            // A null pick leaves the current location unchanged.
            if (obj == null) return;
            using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // The picker only supplies an id, so the full location record is loaded from the
                // database before it is handed to Info.
                Info.UpdateCurrentLocation(new LocationDb(conn, false).GetById(obj.Id));
            }
        }
        #endregion
    }
}
