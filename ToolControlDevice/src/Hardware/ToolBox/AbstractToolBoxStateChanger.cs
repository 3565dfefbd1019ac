using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// State machine to handle changing between unlocked mode and locked mode.
    /// It uses SetSystemMode command including pre-check.
    /// It will display a dialog if there is any problem and 
    /// ask a user of what to do next (retry, cancel, or shutdown).
    /// </summary>
    public abstract class AbstractToolBoxStateChanger : Interfaces.IDeviceChangeStateTransitionHelper
    {
        private readonly SystemModes mNewMode;
        protected IToolboxHAL mHal;
        protected readonly ToolControlGUI.IDisplayManagerInfo mInfo;
        private readonly bool mAllowShutdown;
        private readonly bool mAllowContinueWithError;
        private readonly bool mAllowCancel;
        protected readonly object mLockingObject = new object();
        protected bool mFinished = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="newMode">New mode</param>
        /// <param name="info">Information - to show a dialog and call call result from IDeviceChangeStateTransitionHelper</param>
        /// <param name="allowShutdown">If true, a dialog asks users to shutdown</param>
        /// <param name="allowContinueWithError">If true, a dialog asks users to countinue with errors</param>
        /// <param name="allowCancel">If true, a dialog asks users to cancels</param>
        protected AbstractToolBoxStateChanger(ToolControlHardware.Communication.Commands.SystemModes newMode, ToolControlGUI.IDisplayManagerInfo info, bool allowShutdown, bool allowContinueWithError, bool allowCancel)
        {
            this.mAllowContinueWithError = allowContinueWithError;
            this.mAllowShutdown = allowShutdown;
            this.mAllowCancel = allowCancel;
            this.mNewMode = newMode;
            this.mInfo = info;
        }
        #region GUI
        /// <summary>
        /// Non-null only while the failure dialog is shown; later failures reuse it instead of
        /// opening another.
        /// </summary>
        private ToolControlDevice.Hardware.Toolbox.UserControls.LockFailDialogVM mFailureDialogVM = null;
        protected virtual string ErrorMessage
        {
            get
            {
                return mNewMode.IsLockedMode()
                    ? $"{ToolControlSystem.LocalizedText.GUIStrings.Lock}: {ToolControlSystem.LocalizedText.GUIStrings.Failed}\n{ToolControlSystem.LocalizedText.GUIStrings.CloseDrawersWarning}\n{ToolControlSystem.LocalizedText.GUIStrings.CheckKeyWarning}"
                    : $"{ToolControlSystem.LocalizedText.GUIStrings.Unlock}: {ToolControlSystem.LocalizedText.GUIStrings.Failed}\n{ToolControlSystem.LocalizedText.GUIStrings.OpenDrawerPullWarning}";
            }
        }
        #endregion
        /// <summary>
        /// Start the state change process
        /// </summary>
        /// <param name="hal">HAL for communication with FPGA</param>
        public void ChangeState(IToolboxHAL hal)
        {
            this.mHal = hal;
            Setup();
            StartProcess();
        }

        /// <summary>
        /// Retry the process again.
        /// </summary>
        public void Retry()
        {
            StartProcess();
        }

        /// <summary>
        /// Closes the dialog and calls <see cref="CancelInternal(bool)"/>.
        /// </summary>
        /// <param name="continueWithError">Tell DAS to move the state forward as if there was no error.</param>
        public void Cancel(bool continueWithError)
        {
            if (mFailureDialogVM != null)
            {
                mFailureDialogVM.Close();
                mFailureDialogVM = null;
            }

            CancelInternal(continueWithError);
        }

        /// <summary>
        /// The mode command is sent only when the subclass precondition passes. On failure the
        /// subclass reports through ResultReceived.
        /// </summary>
        protected void StartProcess()
        {
            if (CheckPrecondition())
            {
                SendNewModeCommand();
            }
        }

        /// <summary>
        /// Check preconditions. if any problem exists, this calls <seealso cref="ResultReceived(ConditionCodes)"/> with
        /// a parameter - what to do is up to concrete classes. But in most cases, this calls
        /// <seealso cref="OnSendNewModeResult"/> with a failure to ask fire a dialog.
        /// </summary>
        /// <returns>true when preconditions are ok to send a mode-setting command.</returns>
        /// <exception cref="System.TimeoutException"/>
        protected abstract bool CheckPrecondition();

        /// <summary>
        /// Called after <seealso cref="CheckPrecondition"/> succeeds. Send setSystemMode command
        /// </summary>
        private void SendNewModeCommand()
        {
            mHal.SendSetSystemMode(mNewMode, OnSendNewModeResult);
        }

        /// <summary>
        /// Called when SetSystemMode command completed. Once success, close the dialog
        /// and call <seealso cref="ResultReceived(ConditionCodes)"/>. This also means retried
        /// success. Once failed, show a dialog to retry, etc., or retry through the
        /// dialog that is already shown.
        /// </summary>
        /// <param name="result">Result of the command</param>
        protected void OnSendNewModeResult(ToolControlDevice.Hardware.Commands.CommandResults result)
        {
            // On success the dialog is closed and the result is reported inside the lock, so a
            // concurrent Cancel closes it only once.
            if (result == Commands.CommandResults.Success)
            {
                lock (mLockingObject)
                {
                    if (mFailureDialogVM != null)
                    {
                        mFailureDialogVM.Close();
                        mFailureDialogVM = null;
                    }
                    ResultReceived(ConditionCodes.Success);
                }
            }
            else
            {
                // if it's the first time to get a failed command results, show a form
                if (mFailureDialogVM == null)
                {
                    mFailureDialogVM = new UserControls.LockFailDialogVM(mInfo, ErrorMessage,
                        $"{ToolControlSystem.LocalizedText.GUIStrings.Retry}: {(mNewMode.IsLockedMode() ? ToolControlSystem.LocalizedText.GUIStrings.Lock : ToolControlSystem.LocalizedText.GUIStrings.Unlock)}", this,
                                    mAllowContinueWithError, mAllowShutdown, mAllowCancel);
                }
                else
                {
                    // A failure while the dialog is open is handed to the dialog's retry handling.
                    mFailureDialogVM.RetryCallback();
                }
            }
        }

        /// <summary>
        /// Once new mode is applied correctly, do something to let the class users know.
        /// </summary>
        /// <param name="result">Result code</param>
        protected abstract void ResultReceived(ConditionCodes result);

        /// <summary>
        /// Called from <see cref="Cancel(bool)"/>.
        /// </summary>
        /// <param name="continueWithError">continue with item</param>
        protected abstract void CancelInternal(bool continueWithError);

        /// <summary>
        /// Called from <see cref="ChangeState(IToolboxHAL)"/> before the process starts.
        /// </summary>
        protected abstract void Setup();
    }
}
