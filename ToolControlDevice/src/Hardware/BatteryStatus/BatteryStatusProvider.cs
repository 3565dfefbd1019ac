using System;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.BatteryStatus
{
    public class BatteryStatusProvider : IBatteryStatusProvider
    {
        private IHardwareCommandExecuter mCommandExecutor;
        private BatteryControlStatus mBatteryStatusTracker;

        // Notification of the latest battery control status. Should be published at least once an SendCommandToDevice
        // completes, since that could have changes the state of the device. May be published when battery status
        // messages are received.
        public event Action<BatteryControlStatus> BatteryStatusUpdated;

        /// <summary>
        /// The tracker keeps partial state across health reports. Listeners receive copies and
        /// never this instance.
        /// </summary>
        public BatteryStatusProvider(IHardwareCommandExecuter commandExecutor, BatteryControlConfig batteryConfig)
        {
            mCommandExecutor = commandExecutor;
            mBatteryStatusTracker = new BatteryControlStatus(batteryConfig);
        }

        /// <summary>
        /// The result arrives through the callback after the executor runs the command; this method
        /// does not wait for it.
        /// </summary>
        public void SetBatteryEjectMode(bool isEjectMode, Action<CommandResults> resultCallback)
        {
            mCommandExecutor.SendCommandToDevice(new SetBatteryEjectModeCommand(isEjectMode, resultCallback));
        }

        /// <summary>
        /// Process the latest health report from the catalyst battery control device. 
        /// </summary>
        /// <param name="payload"></param>
        public void ProcessBatteryControlStatusResponse(byte[] payload)
        {
            // Only notify listeners once the full battery control report has been received
            if (mBatteryStatusTracker.ExtractFromHealthPayload(payload))
            {
                // Health reports for single slots only update the tracker. Listeners are notified
                // only when a full BatteryControl report arrives.
                BatteryControlStatus statusForListeners = new BatteryControlStatus(mBatteryStatusTracker);

                // Notify of status only after it's changed timestamps, serial numbers,
                // etc. They may deserialize it on another thread as soon as the call
                // returns, so we need to create a clone of the status for the callers.
                BatteryStatusUpdated?.Invoke(statusForListeners);
            }
        }
    }
}
