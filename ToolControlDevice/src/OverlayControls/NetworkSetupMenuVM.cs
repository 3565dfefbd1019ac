using System;
using System.Diagnostics;
using Common;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// The network setup of a device: Windows' network connections, before the service can be
    /// reached. Closing the menu runs the callback (a new device goes on to join the service).
    /// </summary>
    public class NetworkSetupMenuVM : AbstractMenuVM
    {
        private readonly Action mCallback;

        public NetworkSetupMenuVM(IDeviceInfo info, Action callback) : base(info, GUIStrings.NetworkSetup)
        {
            mCallback = callback;
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.NetworkSetup,
                () => LaunchNetworkConnections(), ConditionLocations.Menu + 332));

            // The menu publishes itself, so constructing it is enough to display it.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        private void LaunchNetworkConnections()
        {
            try
            {
                Process.Start(new ProcessStartInfo("ncpa.cpl") { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log.Write(e);
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*Failed to launch process", Info));
            }
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            mCallback?.Invoke();
        }
    }
}
