using System;
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// The locker's boards: the battery control board (power relay, batteries, door) and the RFID
    /// tag reader. The initializers fill the properties; each stays null until its board is up.
    /// </summary>
    public class HwAbstractionLayer : ILockerHAL
    {
        public ITagReader TagReaderInterface { get; set; }

        public IDoorStatusProvider DoorStatusInterface { get; set; }

        public IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }

        public IBatteryStatusProvider BatteryStatusInterface { get; set; }

        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
        {
            return new Initializer(this, deviceParameters);
        }

        public IHardwareInitializer GetTagReaderInitializer()
        {
            return new RfidReader.Initializer(this);
        }

        /// <summary>
        /// Closes the reader, then asks the battery control board to remove power after the given
        /// seconds (0 or less keeps the power on) and lets the board go.
        /// </summary>
        public void Shutdown(int removePowerSeconds, Action<CommandResults> callback)
        {
            TagReaderInterface?.Dispose();
            TagReaderInterface = null;

            if ((removePowerSeconds > 0) && (SystemPowerControllerInterface != null))
            {
                SystemPowerControllerInterface.SendCommandToDevice(new PowerOffCommand(removePowerSeconds, r => FinishShutdown(r, callback)));
            }
            else
            {
                FinishShutdown(CommandResults.Success, callback);
            }
        }

        private void FinishShutdown(CommandResults result, Action<CommandResults> callback)
        {
            SystemPowerControllerInterface?.Dispose();
            SystemPowerControllerInterface = null;
            DoorStatusInterface = null;
            BatteryStatusInterface = null;
            callback?.Invoke(result);
        }
    }
}
