using System;
using ToolControlDevice.Hardware;

namespace ToolControlDevice.StateManagers
{
    public interface IStateManager : IDisposable
    {
        bool AreThereUnsavedChanges();
        string CurrentStatus { get; }
        string LogOutMessage { get; }
        ToolListVM ToolListManager { get; } 
        void Shutdown(bool removePower, bool immediateLogout, Action<bool> callback);
        IDisposable HardwareMonitor { get; }
        void StartAudit();
        bool IsSimulator { get; }
    }
}
