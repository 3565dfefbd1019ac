using System;
using ToolControlDevice.ServiceInterface;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// Asks for the service a device joins (its address, port and https) and the badge of the
    /// employee who joins it, starting from the previous entry if there is one; accepting hands
    /// the entry to the callback. It shows itself when created.
    /// </summary>
    public class DeviceJoinServiceInfoEntryVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<JoinServiceInfo> mCallback;

        public DeviceJoinServiceInfoEntryVM(JoinServiceInfo previousEntry, IDisplayManagerInfo info, Action<JoinServiceInfo> callback)
            : base(GUIStrings.ServiceConnection, info)
        {
            mCallback = callback;
            ServiceUrl = previousEntry?.ServiceURL;
            ServicePort = previousEntry?.ServicePort ?? 0;
            UseHttps = previousEntry?.UseHttps ?? false;
            Badge = previousEntry?.BadgeCredential;
            Launch();
        }

        public string ServiceUrl { get; set; }

        public int ServicePort { get; set; }

        public bool UseHttps { get; set; }

        public string Badge { get; set; }

        protected override bool FinishCommandCanExecute()
        {
            return !string.IsNullOrWhiteSpace(ServiceUrl) && ServicePort > 0 && !string.IsNullOrWhiteSpace(Badge);
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            mCallback?.Invoke(new JoinServiceInfo(ServiceUrl.Trim(), ServicePort, UseHttps, Badge.Trim()));
        }
    }
}
