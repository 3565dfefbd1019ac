/*
 * Shows a navigable grid of locations under a starting node so an employee can pick a work
 * location, or scan a tag or a work order instead. Refresh loads favorites (only at the starting
 * node) and children, enabling work locations by deposit permission. When the employee has nothing
 * at the start, it falls back to a flat view of the employee's work-location roots. Selecting an
 * org location drills in, and Up and Home move back. Choosing or scanning a permitted work
 * location ends the overlay through Finish, which unsubscribes from scans before firing a
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationSelectorVM : AbstractStandardDeviceOverlayVM, IGenericButtonSelector
    {
        private readonly Action<LocationTreeDisplay> mWorkLocationCallback;
        private readonly Action<string> mWorkOrderCallback;
        private readonly bool mWorkOrderEntryEnabled;
        private bool mActivated;
        private readonly bool mSpeakUserPrompt;
        private readonly WcfEmployee mEmployee;
        /// <summary>
        /// Counts drill-down steps from the start, and zero makes Refresh eligible for the flat
        /// fallback. Selecting a favorite or Home resets it to zero, a normal selection adds one,
        /// and Up subtracts one but never goes below zero.
        /// </summary>
        private int mTreeTraversalDepth;
        private readonly int mInitialLocationId;

        public string PromptText { get; }

        private string mUserInstructions;
        public override string UserInstructions
        {
            get => mUserInstructions;
            protected set
            {
                if (mUserInstructions != value)
                {
                    mUserInstructions = value;
                    OnPropertyChanged(nameof(UserInstructions));
                }
            }
        }

        private LocationTreeDisplay mParentLocation;
        /// <summary>
        /// Every assignment of a different node also sets UserInstructions to that node's name, so
        /// the heading follows navigation.
        /// </summary>
        public LocationTreeDisplay ParentLocation
        {
            get => mParentLocation;
            private set
            {
                if (mParentLocation != value)
                {
                    mParentLocation = value;
                    UserInstructions = mParentLocation.Name;
                }
            }
        }

        public ObservableCollectionRange<IScreenObject> Choices { get; } = new ObservableCollectionRange<IScreenObject>();

        public int NumButtonRows { get; }
        public int NumButtonCols { get; }

        private string mOverrideChoicesText;
        public string OverrideChoicesText
        {
            get => mOverrideChoicesText;
            set
            {
                mOverrideChoicesText = value;
                OnPropertyChanged(nameof(OverrideChoicesText));
            }
        }

        private string mErrorDisplayMessage;
        public string ErrorDisplayMessage
        {
            get => mErrorDisplayMessage;
            set
            {
                mErrorDisplayMessage = value;
                OnPropertyChanged(nameof(ErrorDisplayMessage));
            }
        }


        public ICommand SelectCommand { get; }

        public ICommand UpCommand { get; }
        public ICommand HomeCommand { get; }

        /// <summary>
        /// The first Refresh runs here, so choices are loaded from the database before the overlay
        /// is activated. Row and column counts come from the GUI type.
        /// </summary>
        public WorkLocationSelectorVM(IDisplayManagerInfo info, WcfEmployee employee, int initialLocationId, string promptText, bool workOrderEntryEnabled, Action<LocationTreeDisplay> workLocationCallback, Action<string> workOrderCallback, bool speakUserPrompt = false, int inactivityTimeoutSecs = 0)
            : base(string.Empty, info, inactivityTimeoutSecs: inactivityTimeoutSecs)
        {
            PromptText = promptText;
            mWorkOrderEntryEnabled = workOrderEntryEnabled;
            mWorkLocationCallback = workLocationCallback;
            mWorkOrderCallback = workOrderCallback;
            mSpeakUserPrompt = speakUserPrompt;
            mEmployee = employee;
            
            var (numRows, numCols) = info.GuiType.GetGenericSelectorButtonsNumRowsAndColumns();
            NumButtonRows = numRows;
            NumButtonCols = numCols;

            UpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WorkLocationSelectUp, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => UpCommandCanExecute(),
                ExecuteDelegate = x => UpCommandExecute()
            };

            HomeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WorkLocationSelectHome, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => HomeCommandCanExecute(),
                ExecuteDelegate = x => HomeCommandExecute()
            };

            // CanExecute is always true, so every button press reaches SelectCommandExecute.
            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WorkLocationSelect, HandlerType.DisplayOverlay_Background, false)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SelectCommandExecute(x)
            };
            
            mInitialLocationId = initialLocationId;
            Refresh(initialLocationId);
        }

        /// <summary>
        /// Resets the inactivity timer and clears any error, then reads everything over one
        /// connection: the node, the employee's View and DepositWL rights on it, favorites when at
        /// the starting node, and the node's children.
        /// </summary>
        private void Refresh(int parentId)
        {
            ResetInactivityTimerCommand.Execute(null);
            ErrorDisplayMessage = string.Empty;
            List<IScreenObject> newChildren;
            bool hasSelectableChild;

            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                var ltDB = new LocationTreeDb(conn);
                ParentLocation = ltDB.GetSingleLocationTreeDisplay(parentId);
                var hasViewOnly = ltDB.PermissionCheck(mEmployee.Id, parentId, Permissions.View);
                var canWorkLocationParent = ltDB.PermissionCheck(mEmployee.Id, parentId, Permissions.DepositWL);
                List<LocationTreeDisplay> favorites = null;

                if (parentId == mInitialLocationId)
                {
                    // Favorites are limited to the tree branch of the device location when event
                    // info is present, else of the starting node. They are sorted by name and
                    // placed ahead of the children.
                    favorites = new WcfLocationsFavoritesGetter(conn)
                        .FilterByLocationTreeBranch(Info.EventInfo?.DeviceLocationId ?? mInitialLocationId)
                        .Select(fav => ltDB.GetSingleLocationTreeDisplay(fav.Id2)).OrderBy(ltd => ltd.Name).ToList();
                }

                List<LocationTreeDisplay> children = ltDB.GetChildLocationTreeDisplayNoParent(parentId);

                (hasSelectableChild, newChildren) = ProcessRefreshChildren(favorites, children, canWorkLocationParent, ltDB);

                // This fallback applies only at depth zero, when the employee can neither view nor
                // deposit at this node and no work location is selectable. The view is then
                // replaced by a flat list of the employee's work-location roots under the root
                // location. canWorkLocationParent is passed as false so each work location is
                // checked on its own.
                if ((!hasViewOnly) && (!canWorkLocationParent) && (!hasSelectableChild) && (mTreeTraversalDepth == 0))
                {
                    children = TreeBuilder.BuildWorkLocationAltRootFlatView(ltDB.GetWorkLocationRootDisplay(mEmployee.Id));
                    ParentLocation = ltDB.GetSingleLocationTreeDisplay(EventLog.ROOT_LOCATION_ID);
                    (hasSelectableChild, newChildren) = ProcessRefreshChildren(favorites, children, false, ltDB);
                }
            }

            Choices.ClearAndAddRange(newChildren);
            OnPropertyChanged(nameof(Choices));

            OverrideChoicesText = null;
            // An empty grid shows a scan prompt when work orders can be entered, otherwise a
            // no-work-locations message.
            if (Choices.Count == 0)
            {
                OverrideChoicesText = mWorkOrderEntryEnabled ? GUIStrings.ScanWorkOrder : GUIStrings.NoWorkLocations; 
            }
        }

        /// <summary>
        /// Returns whether any enabled work location was added, together with the buttons,
        /// favorites first. Org locations are always enabled and labelled with their work-location
        /// count. Work locations appear only when enabled, and every other type is left out.
        /// </summary>
        private (bool, List<IScreenObject>) ProcessRefreshChildren(IEnumerable<LocationTreeDisplay> favorites,
            IEnumerable<LocationTreeDisplay> children, bool canWorkLocationParent, LocationTreeDb locationTreeDb)
        {
            bool hasSelectableChild = false;
            List<IScreenObject> newChildren = new List<IScreenObject>();

            void AddLocationTreeDisplaysToWorkLocationSelectorLocationList(IEnumerable<LocationTreeDisplay> displays, bool isFavorite)
            {
                foreach (var ch in displays)
                {
                    switch (ch.LocationType)
                    {
                        case LocationTypes.OrgLocation:
                            var wlCount = locationTreeDb.GetCountOfWorkLocationsUnderLocationId(ch.Id);
                            ch.Enabled = true;
                            newChildren.Add(new WorkLocationSelectorLocation(ch, isFavorite, wlCount));
                            break;
                        case LocationTypes.WorkLocation:
                            // A non-favorite child inherits deposit rights when the parent grants
                            // DepositWL. Favorites are not necessarily children of this node, so
                            // each one gets its own permission check.
                            if (!isFavorite && canWorkLocationParent)
                            {
                                ch.Enabled = true;
                            }
                            else
                            {
                                ch.Enabled = locationTreeDb.PermissionCheck(mEmployee.Id, ch.Id, Permissions.DepositWL);
                            }

                            if (ch.Enabled)
                            {
                                hasSelectableChild = true;
                                newChildren.Add(new WorkLocationSelectorLocation(ch, isFavorite));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            if (favorites != null)
            {
                AddLocationTreeDisplaysToWorkLocationSelectorLocationList(favorites, true);
            }

            AddLocationTreeDisplaysToWorkLocationSelectorLocationList(children, false);

            return (hasSelectableChild, newChildren);
        }

        /// <summary>
        /// The flag keeps repeated activation from replaying the prompt sound or subscribing twice.
        /// Scan data is cleared before subscribing with a kept-alive reference on a background
        /// thread. OnFinished removes that subscription.
        /// </summary>
        public override void Activate()
        {
            if (!mActivated)
            {
                mActivated = true;
                if (mSpeakUserPrompt)
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SelectLocation, PromptText, SoundInfo.PlayOptions.Once));
                }
                Info.EventManager.GetEvent<UserScanClearDataEvent>().Publish(null);
                Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, ThreadOption.BackgroundThread, true);
                base.Activate();
            }
        }

        /// <summary>
        /// Runs on a background thread and ignores scans that fail work-order validation. A scan
        /// matching a tag is treated as a location pick. An active work location the employee may
        /// deposit to finishes the overlay. A location without permission shows an
        /// insufficient-permissions error, and any other tag outcome shows an invalid-scan error. A
        /// scan matching no tag becomes a work order if entry is enabled, otherwise it is rejected.
        /// </summary>
        private void OnScanEvent(UserScanData scan)
        {
            Log.Write($"User input: {scan.ScanValue} from {scan.ScanSource}");
            if (WorkOrderValidator.IsValidWorkOrderScan(scan, Info))
            {
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    var foundTag = new TagDb(conn).GetByTag(scan.ScanValue);
                    if (foundTag != null)
                    {
                        if (foundTag.LocationId.HasValue)
                        {
                            int parentLocationId;
                            var foundLoc = new WcfLocationGetter(conn).GetByPrimaryKey(foundTag.LocationId.Value);
                            if (foundLoc != null)
                            {
                                if (foundLoc.LocationType == LocationTypes.WorkLocation && !foundLoc.Deactivated)
                                {
                                    Log.Write($"User selected work location {foundLoc.DisplayName} via tag scan");
                                    var ltDB = new LocationTreeDb(conn);

                                    if (ltDB.PermissionCheck(mEmployee.Id, foundLoc.Id, Permissions.DepositWL))
                                    {
                                        parentLocationId = ltDB.GetParentLocationLoggingForLocationId(foundLoc.Id);
                                        // The node handed back is built from the location record
                                        // plus its logging parent id, so the receiver gets the
                                        // same kind of value as a button pick.
                                        Finish(() => { mWorkLocationCallback?.Invoke(new LocationTreeDisplay(foundLoc, parentLocationId)); });
                                        return;
                                    }
                                    else
                                    {
                                        Log.Write($"User does not have permissions to the selected work location");
                                        ErrorDisplayMessage = $"{GUIStrings.InsufficientPermissions}: {foundLoc.DisplayName}";
                                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.sil_scan_invalid_op, null, SoundInfo.PlayOptions.Once));
                                        return;
                                    }
                                }
                                else
                                {
                                    Log.Write($"User selected {foundLoc.Id}: {foundLoc.DisplayName} via tag scan, not a valid work location {(foundLoc.Deactivated ? " (DEACTIVATED)" : foundLoc.LocationType.ToString())}");
                                }
                            }
                            else
                            {
                                Log.Write(Log.Type.ERROR, $"Expected location for id {foundTag.LocationId.Value} not found");
                            }
                        }
                        else
                        {
                            Log.Write($"User tag scan does not have associated location: {foundTag.LogInfo()}");
                        }

                        // Reached for a tag with no location, a missing location, or a location
                        // that is not an active work location; all share this error and sound.
                        ErrorDisplayMessage = GUIStrings.InvalidScanForWorkLocation;
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.snd_cannotPerformRequest, null, SoundInfo.PlayOptions.Once));
                        return;
                    }
                }

                if (mWorkOrderEntryEnabled)
                {
                    Finish(() => { mWorkOrderCallback?.Invoke(scan.ScanValue); });
                }
                else
                {
                    ErrorDisplayMessage = GUIStrings.InvalidScanForWorkLocation;
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.snd_cannotPerformRequest, GUIStrings.InvalidScanForWorkLocation, SoundInfo.PlayOptions.Once));
                }
            }
        }

        /// <summary>
        /// Moves to the current node's parent. UpCommandCanExecute disables this at a node that is
        /// its own parent.
        /// </summary>
        private void UpCommandExecute()
        {
            if (mTreeTraversalDepth > 0) mTreeTraversalDepth--;
            Refresh(ParentLocation.ParentId);
        }

        private void HomeCommandExecute()
        {
            mTreeTraversalDepth = 0;
            Refresh(mInitialLocationId);
        }

        /// <summary>
        /// Home is disabled while the current node is already the starting node.
        /// </summary>
        private bool HomeCommandCanExecute() => ParentLocation?.Id != mInitialLocationId;

        /// <summary>
        /// The parameter is cast to WorkLocationSelectorLocation. A favorite does not descend from
        /// the current node, so it resets the depth to zero, while any other button adds one. Org
        /// and Default nodes are drilled into, and a work location finishes with that node.
        /// </summary>
        private void SelectCommandExecute(object obj)
        {
            WorkLocationSelectorLocation button = obj as WorkLocationSelectorLocation;
            LocationTreeDisplay loc = button.LocationTD;
            Log.Write($"User input: ({loc.LocationType}) {loc.DisplayName}");

            if(button.IsFavorite)
            {
                mTreeTraversalDepth = 0;
            }
            else
            {
                mTreeTraversalDepth++;
            }

            switch (loc.LocationType)
            {
                case LocationTypes.OrgLocation:
                case LocationTypes.Default:
                    Refresh(loc.Id);
                    break;
                case LocationTypes.WorkLocation:
                    Finish(() => { mWorkLocationCallback?.Invoke(loc); });
                    break;
            }
        }

        /// <summary>
        /// Cancelling uses the same callback as a pick but passes null, so the receiver must treat
        /// null as cancellation.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            Finish(() => { mWorkLocationCallback?.Invoke(null); });
        }

        private bool UpCommandCanExecute() => (ParentLocation != null) && (ParentLocation.ParentId != ParentLocation.Id);

        /// <summary>
        /// OnFinished runs first, dropping the scan subscription and finishing the overlay, so the
        /// callback runs only after this overlay is finished.
        /// </summary>
        private void Finish(Action callback)
        {
            OnFinished();
            callback?.Invoke();
        }

        protected override void OnFinished()
        {
            // Removes the scan subscription made in Activate before the base finishing logic runs.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
            base.OnFinished();
        }
    }
}
