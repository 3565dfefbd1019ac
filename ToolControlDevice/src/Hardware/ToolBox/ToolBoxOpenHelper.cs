namespace ToolControlDevice.Hardware.Toolbox
{
    using System;
    using ToolControlGUI;
    using ToolControlHardware.Communication.Commands;
    using ToolControlSystem.Enums;

    /// <summary>
    /// Used when a device needs the toolchest to be in another mode, and doesn't want to be in charge of controling that.
    /// For example, a device might need the ToolBox to be in Manage mode in order ti interact with it
    /// </summary>
    public class ToolBoxOpenHelper : AbstractToolBoxStateChanger
    {
        private readonly Action<ConditionCodes> mCallback;

        /// <summary>
        /// The base call fixes the remaining behaviour flags for this helper; only
        /// allowContinueWithError comes from the caller.
        /// </summary>
        public ToolBoxOpenHelper(IDisplayManagerInfo info, SystemModes openMode, Action<ConditionCodes> callback, bool allowContinueWithError=false) : base(openMode, info, false, allowContinueWithError, true)
        {
            mCallback = callback;
        }



        protected override void Setup()
        {
            
        }

        /// <summary>
        /// There is no condition to wait for, so the mode change always proceeds at once.
        /// </summary>
        protected override bool CheckPrecondition()
        {
            return true;
        }

        protected override void ResultReceived(ConditionCodes result)
        {
            // Setting mFinished marks the change complete for the base class before the caller is
            // told.
            mFinished = true;
            mCallback?.Invoke(result);
        }

        protected override void CancelInternal(bool continueWithError)
        {
            // The caller gets either CONTINUE_ON_ERROR or CANCEL_OPERATION, so it can tell a
            // tolerated error from a plain cancel.
            if (continueWithError)
            {
                mCallback?.Invoke(ConditionCodes.ContinueWithError);
            }
            else
            { 
                mCallback?.Invoke(ConditionCodes.ProcessCancelled); 
            }
        }
    }
}
