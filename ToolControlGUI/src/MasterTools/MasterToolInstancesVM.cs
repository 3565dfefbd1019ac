/*
 * Lists the tool instances of the selected master tool within the current location in a
 * filterable, sortable grid view. It offers add, edit, deactivate and reactivate commands on those
 * instances. Every refresh request goes through one lazily created throttler that runs
 * do_RefreshDisplay, which queries the database and then rebuilds the view on the UI thread.
 * Selection changes, the ShowDeactivated toggle and subscribed location, master tool, tool and
 * service parameter events trigger refreshes or reloads. Per-location permission arrays from
 * LoadPermissions gate deactivation and reactivation, and Dispose unsubscribes the handlers and
 * disposes the throttler.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolInstancesVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        #region Private Fields

        /// <summary>
        /// Combined permissions of the current employee at the current location, indexed by casting
        /// a Permissions value to int.
        /// </summary>
        private bool[] mPermissions;
        /// <summary>
        /// Permission arrays keyed by location id, covering the current location and its child
        /// locations that are valid tool homes; a tool homed anywhere else cannot be deactivated or
        /// reactivated.
        /// </summary>
        private Dictionary<int, bool[]> mToolLocationPermissions;
        /// <summary>
        /// Checked before add and edit; when it returns true the user is told to save the kit first
        /// and nothing else happens.
        /// </summary>
        private readonly Func<bool> mIsKitTemplateEdited;
        /// <summary>
        /// Inventory location of the current device, or null when no device record is found; handed
        /// to the add manager and the change updaters.
        /// </summary>
        private readonly int? mLocalLocationId;
        private bool mShowDeactivated;
        /// <summary>
        /// Ids of the rows last loaded, read by OnToolUpdate to decide whether a tool update
        /// concerns this grid; becomes null if the query returned null.
        /// </summary>
        private List<int> mToolInstanceIds = new List<int>(0);
        private CollectionViewSource mToolInstanceCollection;
        /// <summary>
        /// Master tool whose instances are shown; -1 means none is selected, which also disables
        /// the add command.
        /// </summary>
        private int mSelectedId;
        private string mUserDefinedField01Title;
        private string mUserDefinedField02Title;
        private Common.Throttler mRefreshThrottler;

        #endregion Private Fields

        #region Public Properties

        public bool ShowDeactivated
        {
            get
            {
                return mShowDeactivated;
            }
            set
            {
                if (mShowDeactivated != value)
                {
                    mShowDeactivated = value;
                    OnPropertyChanged(nameof(ShowDeactivated));
                    // The reload runs as a background task so the setter returns at once; true
                    // requests an immediate run from the throttler.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        RefreshDisplay(true);
                    });
                }
            }
        }

        #region Commands

        public ICommand AddInstanceCommand { get; }
        public ICommand EditInstanceCommand { get; }
        public ICommand DeactivateInstanceCommand { get; }
        public ICommand ReactivateInstanceCommand { get; }

        #endregion Commands

        #endregion Public Properties

        #region Constructor and Initializing Methods

        public MasterToolInstancesVM(IDisplayManagerInfo info, Func<bool> isKitTemplateEdited) : base(info)
        {
            mIsKitTemplateEdited = isKitTemplateEdited;
            LoadPermissions();
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var localDevice = new WcfDeviceGetter(conn).GetForCurrentDevice();
                // Stays null when the current device has no record.
                mLocalLocationId = localDevice?.InventoryLocationId;
            }
            mSelectedId = -1;
            RefreshDisplay(true);

            // All four handlers are delivered on a background thread, and Dispose removes each of
            // them.
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>()
                .Subscribe(OnCurrentLocationUpdate, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<ToolUpdateEvent>()
                .Subscribe(OnToolUpdate, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>()
                .Subscribe(OnServiceParametersUpdated, ThreadOption.BackgroundThread, true);

            //Added Udf columns to display
            LoadUserDefinedFieldTitles();


            //Add Command
            AddInstanceCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.MasterToolSerialButtonPanel_Add, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => AddInstanceCommandCanExecute(),
                ExecuteDelegate = x => AddInstanceCommandExecute()
            };

            //Edit Command
            EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInstances_Edit, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => EditInstanceCommandExecute((ToolDisplay)x)
            };

            //Deactivate Command
            DeactivateInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolInstances_Deactivate, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => DeactivateInstanceCommandCanExecute((ToolDisplay)x),
                ExecuteDelegate = x => DeactivateInstanceCommandExecute((ToolDisplay)x)
            };

            //Reactivate Command
            ReactivateInstanceCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.MasterToolInstances_Reactivate, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ReactivateInstanceCommandCanExecute((ToolDisplay)x),
                ExecuteDelegate = x => ReactivateInstanceCommandExecute((ToolDisplay)x)
            };
        }

        private void OnServiceParametersUpdated(WcfServiceParameters update)
        {
            if (update.UserDefinedFieldTitleTool01 != null || update.UserDefinedFieldTitleTool02 != null)
            {
                // Both titles are replaced together whenever either is set, so a title that is
                // null in the update also becomes null here.
                UserDefinedField01Title = update.UserDefinedFieldTitleTool01;
                UserDefinedField02Title = update.UserDefinedFieldTitleTool02;
            }
        }

        #endregion Constructor and Initializing Methods

        #region Commands Methods

        private bool AddInstanceCommandCanExecute()
        {
            // Requires a selected master tool and the DeactivateTool flag at the current location,
            // taken from the most recent LoadPermissions call.
            return mSelectedId != -1 && mPermissions[(int)Permissions.DeactivateTool];
        }

        /// <summary>
        /// Unless a kit template has unsaved edits, creates a ToolInstanceAddManager with the
        /// selected master tool id, the current location id and the device's location id, without
        /// keeping a reference to it.
        /// </summary>
        public void AddInstanceCommandExecute()
        {
            if (mIsKitTemplateEdited())
            {
                new MessageOverlayVM(GUIStrings.SaveChangesFirst + ": " + GUIStrings.Kit, mInfo).Launch();
                return;
            }

            //Executing Add Instance Command
            new ToolInstanceAddManager(mInfo, mSelectedId, mInfo.CurrentLocation.Id, mLocalLocationId);
        }

        private void EditInstanceCommandExecute(ToolDisplay tool)
        {
            if (mIsKitTemplateEdited())
            {
                new MessageOverlayVM(GUIStrings.SaveChangesFirst + ": " + GUIStrings.Kit, mInfo).Launch();
                return;
            }


            new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, tool.Id, false).Launch();
        }

        private bool DeactivateInstanceCommandCanExecute(ToolDisplay tool)
        {
            // Only an active tool with no PocketID value qualifies; a null tool fails the == false
            // test and falls through to false.
            if (tool?.ToolInfo.Deactivated == false &&
                !tool.ToolInfo.PocketID.HasValue)
            {
                return CanUserDeactivateReactivate(tool);
            }

            return false;
        }

        private bool CanUserDeactivateReactivate(ToolDisplay tool)
        {
            bool[] toolPermissions = null;
            // TryGetValue fails for a home location outside the loaded set, making the whole check
            // false; a found entry still needs the DeactivateTool flag, which governs reactivation
            // as well.
            return mToolLocationPermissions?.TryGetValue(tool.ToolInfo.HomeLocationID, out toolPermissions) == true 
                && toolPermissions != null && toolPermissions[(int)Permissions.DeactivateTool]
                && tool.MasterTool.IssueBehavior != IssueBehavior.Device;  //Individually tracked tools will not be able to issue if they are not in a location they set it to be deactivated in.
        }

        private void DeactivateInstanceCommandExecute(ToolDisplay tool)
        {
            // Nothing changes until the user answers the confirmation dialog, whose answer an
            // error handler passes to DeleteIfTrue.
            new DialogOverlayVM(GUIStrings.AreYouSureDeleteSelectedItem, mInfo,
                mInfo.ErrorHandlerFactory.Get<bool>((ans) => DeleteIfTrue(ans, tool),
                ConditionLocations.MasterToolInstances_Deactivate_DialogOverlay,
                HandlerType.DisplayOverlay_Background)).Launch();
        }

        private void DeleteIfTrue(bool answer, ToolDisplay tool)
        {
            Common.Log.Write($"Input: answer {answer}");
            if (answer)
            {
                //Permanently delete
                if(tool.HomeLocation.LocationType == LocationTypes.MaintenanceLocalLocation)
                {
                    // Tools homed at a maintenance local location are scrapped outright, and all
                    // others are only marked deactivated.
                    new ToolScrapGuiUpdater(new List<int>() { tool.ToolInfo.ID }).Execute(mInfo);
                }
                else
                {
                    //Change status's to deactivated
                    var updatedInfo = new WcfTool(tool.ToolInfo)
                    {
                        Deactivated = true
                    };
                    // The update carries a copy of the tool info with Deactivated set;
                    // CheckUpdatesForDeactivatingKitChildren sees the list before it is executed
                    // with the tool's device location and the local location id.
                    var changeUpdates = new List<WcfToolChangeUpdate>() { new WcfToolChangeUpdate(tool.ToolInfo.ID, updatedInfo) };
                    ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(mInfo, changeUpdates);
                    ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, changeUpdates, tool.ToolInfo.DeviceLocationID, mLocalLocationId);
                }
            }
        }

        private bool ReactivateInstanceCommandCanExecute(ToolDisplay tool)
        {
            // Null or active tools cannot be reactivated; otherwise the location permission check
            // used for deactivation applies.
            return tool?.ToolInfo.Deactivated == true && CanUserDeactivateReactivate(tool);
        }

        private void ReactivateInstanceCommandExecute(ToolDisplay tool)
        {
            //Change status's to reactivated
            var updatedInfo = new WcfTool(tool.ToolInfo)
            {
                Deactivated = false
            };

            // Sends one change update carrying the copied tool info with Deactivated cleared; this
            // path makes no kit children check.
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, new WcfToolChangeUpdate(tool.Id, updatedInfo, default, null, null, null, null, null),
                tool.ToolInfo.DeviceLocationID, mLocalLocationId);
        }

        #endregion Commands Methods
        #region Overridden Methods

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>()
                .Unsubscribe(OnCurrentLocationUpdate);

            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);

            mInfo.EventManager.GetEvent<ToolUpdateEvent>()
                .Unsubscribe(OnToolUpdate);

            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>()
                .Unsubscribe(OnServiceParametersUpdated);

            // Clearing the field makes a later RefreshDisplay build a new throttler rather than
            // use the disposed one.
            mRefreshThrottler?.Dispose();
            mRefreshThrottler = null;
            base.Dispose();
        }

        #endregion Overridden Methods
        #region Events

        private void OnCurrentLocationUpdate(WcfLocation location)
        {
            // Permissions are reloaded before the refresh because both they and the listed
            // instances depend on the current location.
            LoadPermissions();
            RefreshDisplay(true);
        }

        private void OnMasterToolUpdate(List<int> masterToolIdList)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MasterToolFullUI_OnMasterToolUpdate, mInfo, () =>
            {
                // Refreshes only when the selected master tool is among the updated ids, and
                // requests it without the immediate flag.
                if (masterToolIdList != null && masterToolIdList.Contains(mSelectedId))
                {
                    RefreshDisplay();
                }
            });
        }

        private void OnToolUpdate(List<int> toolIds)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MasterToolFullUI_OnToolUpdate, mInfo, () =>
            {
                // Copies the field so a refresh replacing it on another thread cannot change the
                // list mid-check; a null copy or null toolIds skips the refresh.
                var instanceIds = mToolInstanceIds;
                if (instanceIds != null && toolIds?.Any(tId => instanceIds.Contains(tId)) == true)
                {
                    RefreshDisplay();
                }
            });
        }

        #endregion Events
        #region IObjectEditorSubUI

        public event Action Changed;

        public event Action ConflictingUpdate;

        #endregion IObjectEditorSubUI
        #region User Defined Columns

        public ICollectionView ToolInstanceView { get; private set; }

        public string UserDefinedField01Title
        {
            get
            {
                return mUserDefinedField01Title;
            }
            set
            {
                mUserDefinedField01Title = value;
                OnPropertyChanged(nameof(UserDefinedField01Title));
            }
        }
        public string UserDefinedField02Title
        {
            get
            {
                return mUserDefinedField02Title;
            }
            set
            {
                mUserDefinedField02Title = value;
                OnPropertyChanged(nameof(UserDefinedField02Title));
            }
        }

        private void LoadUserDefinedFieldTitles()
        {
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // Expects at least two titles, the first for field 01 and the second for field 02.
                var titles = new ToolControlDatabase.Update.ServiceParametersDb(conn).GetUserDefinedFieldTitles();
                UserDefinedField01Title = titles[0];
                UserDefinedField02Title = titles[1];
            }
        }

        #endregion

        private void LoadPermissions()
        {
            ProfileDb profileDb;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                profileDb = new ProfileDb(conn);
                mPermissions = profileDb.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id,
                mInfo.CurrentLocation.Id);

                // ToDictionary throws on a repeated child id, and the Add below throws if the
                // current location id is already a key, so the child list must not include the
                // current location.
                mToolLocationPermissions = new LocationTreeDb(conn).GetListOfChildrenIds(mInfo.CurrentLocation.Id, LocationTypesExtensionMethods.IsValidToolHome)
                    .ToDictionary(c => c, c => profileDb.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, c));
                mToolLocationPermissions.Add(mInfo.CurrentLocation.Id, mPermissions);
            }
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // Stores the id and forces an immediate rebuild of the instance list.
            mSelectedId = id;
            RefreshDisplay(true);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // Clears the selection, so the grid reloads for id -1 and the add command is disabled.
            mSelectedId = -1;
            RefreshDisplay(true);
        }

        private void RefreshDisplay(bool immediate = false)
        {
            // Every request shares one throttler built with do_RefreshDisplay and the 5000
            // argument, and immediate is forwarded to RequestAction.
            mRefreshThrottler = mRefreshThrottler ?? new Common.Throttler(do_RefreshDisplay, 5000);
            mRefreshThrottler.RequestAction(immediate);
        }
        protected override void OnFilterRefresh()
        {
            // Asks the current view to refresh on the UI thread, so its filter is applied again
            // without reloading data.
            ToolControlSystem.BaseThreadHelper.RefreshOnUIThread(ToolInstanceView);
        }

        private void do_RefreshDisplay()
        {
            var items = new List<ToolDisplay>();
            // Reads the selection once, so the whole query uses one id even if ChangeSelection
            // runs meanwhile.
            int selectedId = mSelectedId;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // With no current location the query gets -1 as the location id; ShowDeactivated
                // decides whether deactivated instances are included.
                items = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).FilterByMasterToolIdAndLocationId(selectedId, mInfo.CurrentLocation?.Id ?? -1, ShowDeactivated);
            }
            mToolInstanceIds = items?.Select(t => t.Id).ToList();

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                //Get sort descriptions
                var sortDesc = ToolInstanceView?.SortDescriptions.FirstOrDefault();

                // A new source and view replace the old ones on every refresh, so the filter and
                // sort must be set again each time.
                mToolInstanceCollection = new CollectionViewSource { Source = items };

                ToolInstanceView = mToolInstanceCollection.View;

                ToolInstanceView.Filter = FilterPredicate;//Custom filter

                OnPropertyChanged(nameof(ToolInstanceView));

                //Must change order after view is created, can't be done before
                if (sortDesc != null)
                {
                    ToolInstanceView.SortDescriptions.Add(sortDesc.Value);
                }
                else
                {
                    // Default order is by home location path, ascending.
                    ToolInstanceView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.HomeLocationPath), ListSortDirection.Ascending));
                }
            });
        }
    }
}
