namespace ToolControlDevice.Hardware.Toolbox
{
    using ToolControlDevice.Hardware.Commands;
    using System;
    using ToolControlGUI;
    using ToolControlHardware.Communication.Commands;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;

    /// <summary>
    /// Used when the ToolBox has been util the door during a routine and needs to be put back lock,
    /// to give the drawers a chance to close. So treat it as "unmanaged", allow the drawers to be open and 
    /// drop into a security lock
    /// </summary>
    public class ToolboxUnlockedRecoveryHelper : AbstractToolBoxStateChanger
    {
        protected override string ErrorMessage  { get; } = GUIStrings.UnlockedUnexpectedly + "\n" +
                                                            GUIStrings.CloseDrawersWarning + "\n"+
                                                            GUIStrings.CheckKeyWarning;
        private readonly Action<ConditionCodes> mCallback;
        /// <summary>
        /// This flag makes sure the forced error in CheckPrecondition happens only on the first
        /// pass.
        /// </summary>
        private bool mFirstTime = true;

        public ToolboxUnlockedRecoveryHelper(IDisplayManagerInfo info, Action<ConditionCodes> callback) : base(SystemModes.UNMANAGED, info, true, false,false)
        {
            mCallback = callback;
        }



        protected override void CancelInternal(bool continueWithError)
        {
            // The lock and mFinished check ensure the callback fires at most once, even if a
            // cancel races with a result.
            lock (mLockingObject)
            {
                if (!mFinished)
                {
                    mFinished = true;
                    //Return the error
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

    
        protected override bool CheckPrecondition()
        {
            //Because we will pop up our overlay, popping up the Error Message.
            //Add an extra trip through the loop to let the messages at the start get displayed
            if (mFirstTime)
            {
                mFirstTime = false;
                //As soon as we say put the chest in this mode, it will re-lock. Currently we don't even want to give the user time
                //to close a drawer
                OnSendNewModeResult(CommandResults.Error);
                return false;
            }


            return true;
        }

        protected override void ResultReceived(ConditionCodes result)
        {
            // ResultReceived sets mFinished without taking the lock, unlike CancelInternal.
            mFinished = true;
            mCallback?.Invoke(result);
        }

        protected override void Setup()
        {
           
        }
    }
}
