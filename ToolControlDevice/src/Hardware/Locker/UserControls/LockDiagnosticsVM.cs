using System;
using System.Windows.Input;

using Common;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlDevice.OverlayControls;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared.SelectorButtons;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// View model for the lock diagnostics view.
    /// </summary>
    public class LockDiagnosticsVM : AbstractDiagnosticsDeviceVM
    {
        private readonly ILockerHAL mHal;

        // Called when the diagnostics are finished
        private Action<object> mCallback;

        #region Properties and property bound data
        // Sends the door unlock command
        public ICommand SendUnlockCommand { get; }

        // result of the unlock command
        private bool mUnlockCommandResult = false;

        // current door status
        private bool mIsUnlocking = false;
        private bool mIsLocked = false;
        private bool mIsDoorClosed = false;
        #endregion // Properties and property bound data

        /// <summary>
        /// Constructor
        /// </summary>
        public LockDiagnosticsVM(IDeviceInfo info, ILockerHAL hal, Action<object> callback) : base(GUIStrings.Diagnostics + ": " + GUIStrings.Lock, info)
        {
            mHal = hal;
            mCallback = callback;
            // Entering diagnostics mode here is undone by the switch back to normal in OnFinished.
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);
            SendUnlockCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.LockerDiagnostics_Unlock)
            {
                CanExecuteDelegate = x => !ProcessActive,
                ExecuteDelegate = x => SendUnlockCommandExecute()
            };

        }

        public override void Activate()
        {
            // The subscription made here is removed in OnFinished so the view model stops
            // receiving door updates after it closes.
            if (mHal?.DoorStatusInterface != null)
            {
                // listen for door status updates
                mHal.DoorStatusInterface.DoorStatusUpdated += OnDoorStatusUpdated;
                // go ahead and request door status
                mHal.DoorStatusInterface.DoorStatusRequest(OnDoorStatusRequestResult);
            }
            base.Activate();
        }

        private void OnDoorStatusRequestResult(CommandResults result)
        {
            Log.Write(result);
        }

        /// <summary>
        /// Don't allow the user to leave the diagnostics screen if the door is not secured.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            // Leaving needs confirmation unless the door is both closed and locked; the flags
            // start false, so confirmation is asked until the first status arrives.
            if (!IsDoorClosed || !IsLocked)
            {
                // notify the user that they are leaving the cabinet with the door not secured.
                Log.Write("Door not secured, asking for confirmation to leave anyway");
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                    new DialogOverlayVM(GUIStrings.CabinetDoorNotSecured + "  " + GUIStrings.ContinueAnywayPrompt, Info, OnUserCancelAnywayDialogResult));
            }
            else base.CancelCommandExecute();
        }

        private void OnUserCancelAnywayDialogResult(bool result)
        {
            Log.Write($"User input: {result}");
            if (result)
                base.CancelCommandExecute();
        }

        /// <summary>
        /// Called when the overlay is being removed from display.
        /// </summary>
        protected override void OnFinished()
        {

            if (mHal?.DoorStatusInterface != null)
            {
                // remove the subscriber to stop listening for door status updates when we leave this view
                mHal.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdated;
            }
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            base.OnFinished();
            mCallback?.Invoke(null); // go back to lock diag page
        }

        private void OnDoorStatusUpdated(DoorStatusData status)
        {
            // A null status is ignored, so the displayed door state keeps its last known values.
            if(status != null)
            {
                IsUnlocking = status.UnlockingInProcess;
                IsLocked = status.IsLocked;
                IsDoorClosed = status.IsClosed;

                UpdateTestInfo();
            }

        }

        #region Properties and property bound data methods
        /// <summary>
        /// Indicates if we tried to unlock the door when we were allowed to
        /// </summary>
        public bool UnlockCommandResult
        {
            get { return mUnlockCommandResult; }
            set
            {
                mUnlockCommandResult = value;
                OnPropertyChanged("UnlockCommandResult");
            }
        }

        public bool IsUnlocking
        {
            get { return mIsUnlocking; }
            set
            {
                mIsUnlocking = value;
                OnPropertyChanged("IsUnlocking");
            }
        }

        public bool IsLocked
        {
            get { return mIsLocked; }
            set
            {
                mIsLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }

        public bool IsDoorClosed
        {
            get { return mIsDoorClosed; }
            set
            {
                mIsDoorClosed = value;
                OnPropertyChanged("IsDoorClosed");
            }
        }
        #endregion // Properties and property bound data methods

        #region Command Methods

        /// <summary>
        /// Send the door unlock command and hope for the best
        /// </summary>
        private void SendUnlockCommandExecute()
        {
            ProcessActive = true;
            // Without a door interface the unlock is reported as an error, which clears
            // ProcessActive and re-enables the command.
            if (mHal.DoorStatusInterface != null)
            {
                mHal.DoorStatusInterface.UnlockDoor(OnDoorUnlockCommandResponse);
            }
            else OnDoorUnlockCommandResponse(CommandResults.Error);
        }

        private void OnDoorUnlockCommandResponse(CommandResults result)
        {
            // Only Success counts; any other result, including Error, leaves UnlockCommandResult
            // false.
            UnlockCommandResult = result == CommandResults.Success;
            ProcessActive = false;
            UpdateTestInfo();
        }
        #endregion
    }
}
