using System;

namespace ToolControlDevice.Hardware.LockStatus
{
    public interface ILockStatusProvider
    {
        bool WasUnlockedAtStartupSticky { get; set; }
        event Action<bool> UnexpectedIsLockedStatusChange;
    }
}
