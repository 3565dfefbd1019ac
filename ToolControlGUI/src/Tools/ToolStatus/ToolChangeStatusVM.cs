/*
 * Runs the status panel for a single tool. ChangeTool stores the user's permission flags, whether
 * an employee is logged in and the tool, and CreateViews then rebuilds the views of that tool's
 * statuses and of the status types its tool type supports. Pressing a status type's button toggles
 * that status for the tool: it sets a new status when allowed, undoes a pending change, or clears
 * an active status when permitted. Refusals are logged and shown in message overlays. The panel
 * also launches the add-status overlay and a diagnostics overlay for the tool's device.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Controls;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Diagnostics;
using ToolControlGUI.Employees;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using Common;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ToolChangeStatusVM : AbstractToolStatusControlVM
    {
        private ToolIdCardVM mToolIdCard;
        private bool mUserIsLoggedIn;
        private ToolDisplay mSelectedToolDisplay;
        private AddStatusOverlayVM mAddStatusOverlayVM;

        /// <summary>
        /// A null infoCache passes null status types to the base.
        /// </summary>
        public ToolChangeStatusVM(IDisplayManagerInfo info, ToolDisplayCache infoCache, ToolIdCardVM toolIdCard = null)
            : base(info, infoCache?.StatusTypes)
        {
            mToolIdCard = toolIdCard;

            AddStatusCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolChangeStatus_AddStatus, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => AddStatusCommandCanExecute(),
                ExecuteDelegate = x => AddStatusCommandExecute()
            };

            DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolChangeStatus_ShowDiagnosticsOverlay, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => DiagnosticsCommandCanExecute(),
                ExecuteDelegate = DiagnosticsCommandExecute
            };
        }

        /// <summary>
        /// Call this before CreateViews, because the views and the support checks read
        /// SelectedToolDisplay. The permission array is indexed by Permissions enum values.
        /// </summary>
        public void ChangeTool(ToolDisplay newTool, bool[] userPermissions)
        {
            mPermissions = userPermissions;
            // A user counts as logged in whenever the current employee is not the locked
            // placeholder employee.
            UserIsLoggedIn = mInfo.CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id;
            SelectedToolDisplay = newTool;
        }

        /// <summary>
        /// This raises the change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool UserIsLoggedIn
        {
            get => mUserIsLoggedIn;
            set
            {
                mUserIsLoggedIn = value;
                OnPropertyChanged(nameof(UserIsLoggedIn));
            }
        }

        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            private set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged(nameof(SelectedToolDisplay));
            }
        }

        /// <summary>
        /// Null while no tool has been set.
        /// </summary>
        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection => SelectedToolDisplay?.ToolStatusesCollection;
        
        /// <summary>
        /// The change notifications are raised after each rebuild so that bindings switch to the
        /// new view objects.
        /// </summary>
        public void CreateViews()
        {
            CreateToolStatusesCollectionViewSource(); //new ToolStatuses Assigned
            OnPropertyChanged(nameof(ToolStatusesCollectionView));

            CreateAvailableStatusTypesCollectionView();
            OnPropertyChanged(nameof(AvailableStatusTypesCollectionView));
        }

        //Take a status type and returns a boolean depending on whether or not the status type supports this device type
        protected override bool IsStatusTypeSupported(WcfStatusType statusType)
        {
            // This is a bitwise flag test. For example, SupportedDevices 0b0110 and ToolType
            // 0b0010 give a nonzero result, so the type is supported. With no tool set, the result
            // is false.
            return SelectedToolDisplay != null && (statusType.SupportedDevices & SelectedToolDisplay.ToolType) != 0; 
        }
        //Event Handler for when a specific status type's background button is pressed
        protected override void OnStatusTypeSelected(IScreenObject screenObjectDisplay)
        {
            ToolStatusDisplay toolStatus = null; 
            // First throws if no status type has the pressed object's id.
            var statusType = mStatusTypes.First(st => st.Id == screenObjectDisplay.Id);

            var (canSet, canClear) = GetStatusPermissions(statusType.Id);

            //Assigns first element of ToolStatusesCollection where ToolStatusDisplay.ToolStatus.StatusType equals idObject.Id
            toolStatus = SelectedToolDisplay.GetToolStatusDisplay((ToolStatuses)statusType.Id);
            
            //Create tool status 
            if (toolStatus == null)
            {
                // A tool that is present, meaning not issued, and whose status type blocks setting
                // while present is refused before permissions are checked, so even a permitted
                // user cannot set it.
                if (!SelectedToolDisplay.IsIssued && statusType.BlockSetPresent)
                {
                    new MessageOverlayVM(statusType.DisplayName + ": " + GUIStrings.PreventSetWhenPresent, mInfo).Launch();
                }
                else if (canSet)
                {
                    //Launch Status Change Command
                    toolStatus = SelectedToolDisplay.ActivateStatus((ToolStatuses)screenObjectDisplay.Id, mInfo.CurrentEmployee);
                }
                else
                {
                    Log.Write("User does not have permission to set status: " + statusType.LogInfo());
                    new MessageOverlayVM(GUIStrings.InsufficientPermissions, mInfo).Launch();
                }
            }
            else if (toolStatus.IsChanged)
            {
                // A status changed but not yet saved is reverted with no permission check. This
                // branch comes before the active branch, so changing the same status twice cancels
                // the first change.
                toolStatus.Undo();
            }
            else if (toolStatus.IsActive)
            {
                //Launch status change command
                if (canClear)
                {
                    // Clearing is allowed only for an active, unchanged status when the user has
                    // the clear permission for this type.
                    toolStatus.Clear();
                }
                else
                {
                    Log.Write("User does not have permission to clear status: " + statusType.LogInfo());
                    new MessageOverlayVM(GUIStrings.InsufficientPermissions, mInfo).Launch();
                }
            }
            else
            {
                // Reached by a status that is neither changed nor active.
                Log.Write("Unexpected: " + toolStatus.ToolStatus.LogInfo());
            }
        }

        public override System.Windows.Input.ICommand AddStatusCommand { get; }

        private void AddStatusCommandExecute()
        {
            AddStatusLaunch(false, null);
        }

        private bool AddStatusCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// The overlay gets this view model and the ID card. It is kept in a field, and a new one
        /// is built on every launch.
        /// </summary>
        public void AddStatusLaunch(bool saveMode, Action<OverlayFinishTypes> onFinishedCallback)
        {
            mAddStatusOverlayVM = new AddStatusOverlayVM(mInfo, this, mToolIdCard, saveMode, onFinishedCallback);
            mAddStatusOverlayVM.Launch();
        }

        public override System.Windows.Input.ICommand DiagnosticsCommand { get; }

        /// <summary>
        /// Any parameter other than a ToolStatusDisplay is ignored. The device serial number is
        /// looked up by the status's tool id, and the generic device text is used when no device is
        /// found.
        /// </summary>
        private void DiagnosticsCommandExecute(object statusObject)
        {
            if (statusObject is ToolStatusDisplay toolStatus)
            {
                string serialNumber;
                using (DbConnection confDb = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    confDb.Open();
                    serialNumber = new WcfDeviceGetter(confDb, null, null).GetByToolId(toolStatus.ToolStatus.ToolID)?.SerialNumber ?? GUIStrings.Device;
                }
                new ServiceConnectDiagnosticsVM(mInfo, null, serialNumber).Launch();
            }
        }

        private bool DiagnosticsCommandCanExecute()
        {
            // Both conditions are needed: the GUI type must be listed in the devices table, and
            // the user needs the diagnostics permission. Before ChangeTool supplies permissions,
            // mPermissions is null and the command stays disabled.
            return mInfo.GuiType.IsInDevicesTable() && (mPermissions?[(int)Permissions.Diagnostics] ?? false);
        }
    }
}
