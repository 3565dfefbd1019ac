using System;
using Common;

namespace ToolControlDevice.Hardware.LockStatus
{
    /// <summary>
    /// Reports the lock moving by itself, as the lock board tells it through its error state
    /// messages: a lock not commanded raises UnexpectedIsLockedStatusChange(true), an unlock raises
    /// it with false and marks the box as having been unlocked.
    /// </summary>
    public class LockStatusProvider : ILockStatusProvider
    {
        public bool WasUnlockedAtStartupSticky { get; set; }

        public event Action<bool> UnexpectedIsLockedStatusChange;

        public void ProcessSpontaneousLock()
        {
            Log.Write(Log.Type.Warning, "Lock board reports the lock locked by itself");
            UnexpectedIsLockedStatusChange?.Invoke(true);
        }

        public void ProcessSpontaneousUnlock()
        {
            Log.Write(Log.Type.Warning, "Lock board reports the lock unlocked by itself");
            WasUnlockedAtStartupSticky = true;
            UnexpectedIsLockedStatusChange?.Invoke(false);
        }
    }
}
