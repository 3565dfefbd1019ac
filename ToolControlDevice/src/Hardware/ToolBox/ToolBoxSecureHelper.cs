/*
 * Switches the toolbox into a secure system mode only once all drawers are closed, and reports the
 * outcome through a callback. While a drawer is open, the precondition check shows a close-drawers
 * message, listens for drawer changes and defers. The first closed notification dismisses the
 * message, stops listening and restarts the process. The callback gets the mode-change result, or
 * ContinueWithError or DrawerOpen on cancel.
 */
using System;
using System.Threading;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolBoxSecureHelper : AbstractToolBoxStateChanger
    {
        private readonly Action<ConditionCodes> mCallback;
        private MessageOverlayVM mUserMessageOverlay = null;

        /// <summary>
        /// With retryForever the failure dialog offers no cancel, so only a successful mode change
        /// (or continue/shutdown where allowed) ends the helper.
        /// </summary>
        public ToolBoxSecureHelper(IDisplayManagerInfo info, ToolControlHardware.Communication.Commands.SystemModes secureMode, Action<ConditionCodes> callback, bool allowContinueWithError = false, bool allowShutdown = false, bool retryForever = false)
            : base(secureMode, info, allowShutdown, allowContinueWithError, !retryForever)
        {
            mCallback = callback;
        }

        protected override void Setup()
        {
        }

        protected override bool CheckPrecondition()
        {
            // Once a result or a cancel has finished the helper, no new drawer wait is started.
            lock(mLockingObject)
            {
                if(mFinished)
                    return false;
            }

            if(mHal.DrawerStateChangeProvider.DrawerStateStatus.IsOpen)
            {
                // Subscribing before the overlay is shown means a drawer closing while the message
                // is up still triggers the restart.
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChangeWaitingForClosed;
                mUserMessageOverlay = new MessageOverlayVM(GUIStrings.CloseDrawersWarning, mInfo, OnMessageOverlayResponse);
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(mUserMessageOverlay);
                return false;
            }

            return true;
        }

        protected override void ResultReceived(ConditionCodes result)
        {
            mFinished = true;
            mCallback?.Invoke(result);
        }

        protected override void CancelInternal(bool continueWithError)
        {
            lock(mLockingObject)
            {
                // The callback fires here only if no result or earlier cancel has finished the
                // helper, so repeated cancels report once.
                if(!mFinished)
                {
                    mFinished = true;
                    if(continueWithError)
                        mCallback?.Invoke(ConditionCodes.ContinueWithError);
                    else
                        mCallback?.Invoke(ConditionCodes.DrawerOpen);
                }
            }
        }

        private void OnMessageOverlayResponse()
        {
            // Clearing the reference stops the drawer-closed handler from finishing an overlay the
            // user already dismissed.
            mUserMessageOverlay = null;
        }

        private void OnDrawerStateChangeWaitingForClosed(DrawerStateChangeData newStatus)
        {
            if(!newStatus.IsOpen)
            {

                if(mUserMessageOverlay != null)
                {
                    mUserMessageOverlay.FinishCommand.Execute(null);
                }
                // Unsubscribing before the restart keeps later drawer events from triggering more
                // restarts; if a drawer is open again, CheckPrecondition subscribes anew.
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChangeWaitingForClosed;
                // Blocks the thread that raised the drawer event for 1.5 s before restarting.
                Thread.Sleep(1500);
                StartProcess();
            }
        }
    }
}
