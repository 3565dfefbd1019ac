using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockStatus;

namespace ToolControlDevice.Hardware.LockBoard
{
    /// <summary>
    /// The lock board once booted: takes the system mode, camera power and lock commands, and
    /// passes its drawer (box status), lock and health reports to its providers.
    /// </summary>
    public class LockBoardHW : AbstractHardwareCommandExecutor
    {
        private const int COMMAND_RETRY_ATTEMPTS = 2; // Try first, then retry one more time

        public DrawerStateChangeEventProvider DrawerStateChangeEventProvider
        {
            get => mDrawerStateChangeEventProvider;
        }

        public LockStatusProvider LockStatusProvider
        {
            get => mLockStatusProvider;
        }

        public LockBoardHW(IHardwareInterface hwInterface) :
            base(hwInterface, "LockBoard", COMMAND_RETRY_ATTEMPTS)
        {
            mDrawerStateChangeEventProvider = new DrawerStateChangeEventProvider();
            mLockStatusProvider = new LockStatusProvider();
            mHealthTracker = new LockBoardHealthInfo();
        }
    }
}
