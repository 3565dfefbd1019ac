/*
 * Creates the battery control board's command executor, allowing two attempts per command. It
 * hands itself to a battery status provider and a door status provider, which reach the board
 * through it, and the two properties expose those providers.
 */
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    public partial class BatteryControlHW : AbstractHardwareCommandExecutor
    {
        private const int COMMAND_RETRY_ATTEMPTS = 2; // Try first, then retry one more time

        public BatteryStatusProvider BatteryStatusProvider 
        {
            get => mBatteryStatusProvider;
        }
        public DoorStatusProvider DoorStatusProvider
        {
            get => mDoorStatusProvider;
        }

        public BatteryControlHW(HardwareInterface hwInterface, BatteryControlConfig batteryConfig) :
            base(hwInterface, "BatteryControl", COMMAND_RETRY_ATTEMPTS)
        {
            // The provider sends its commands, such as the eject mode command, back through this
            // executor.
            mBatteryStatusProvider = new BatteryStatusProvider(this, batteryConfig);
            mDoorStatusProvider = new DoorStatusProvider(hwInterface, this);
        }
    }
}
