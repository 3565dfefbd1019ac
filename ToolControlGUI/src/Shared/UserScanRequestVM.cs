using System;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI.HardwareInterfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Asks the user to scan a badge or tag and hands the value read to the callback. While it is
    /// shown the scan goes to it alone (UserScanIgnoreEvent). A scan that scanFilter refuses, or
    /// that is not a badge of the given employee, is left unanswered and the overlay waits for the
    /// next. Cancel or the timeout hand null to the callback.
    /// </summary>
    public class UserScanRequestVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<string> mCallback;
        private readonly WcfEmployee mEmployee;
        private readonly Func<UserScanData, bool> mScanFilter;
        private string mScanValue;

        public UserScanRequestVM(
            string promptText,
            Action<string> callback,
            IDisplayManagerInfo info,
            int userScanTimeoutSeconds = 0,
            bool speakPrompt = false,
            WcfEmployee employee = null,
            Func<UserScanData, bool> scanFilter = null)
            : base(promptText, info, HelpMenuKey.Undefined, false, userScanTimeoutSeconds, speakPrompt)
        {
            mCallback = callback;
            mEmployee = employee;
            mScanFilter = scanFilter;
        }

        public override void Activate()
        {
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(true);
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.BackgroundThread, true);
            base.Activate();
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
            Info.EventManager.GetEvent<UserScanIgnoreEvent>().Publish(false);
            base.OnFinished();
        }

        protected override void OnFinishedCallbackInvoke(Action<OverlayFinishTypes> onFinishedCallback)
        {
            mCallback?.Invoke(mScanValue);
        }

        private void OnUserScanReceived(UserScanData scanData)
        {
            if (IsFinished)
            {
                return;
            }
            bool isEmployeeBadge = mEmployee == null
                || scanData.ScanValue == mEmployee.Badge
                || scanData.ScanValue == mEmployee.TemporaryBadge?.Badge;
            if (!isEmployeeBadge || !(mScanFilter?.Invoke(scanData) ?? true))
            {
                Log.Write("Scan refused: " + scanData.LogInfo());
                return;
            }
            mScanValue = scanData.ScanValue;
            OnFinished();
        }
    }
}
