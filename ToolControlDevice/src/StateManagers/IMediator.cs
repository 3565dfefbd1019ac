using System;
using ToolControlGUI;
using ToolControlDevice.Login;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.ToolBox;

namespace ToolControlDevice.StateManagers
{
    public interface IMediator : IDeviceInfo
    {
        void SetCurrentEmployee(WcfEmployee currentEmployee);
        void StartSession(LogInCompleteData logInData);
        void EndSession(DateTime timeStamp);
        void Shutdown();

        IStateManager HardwareLayer { get; }
    }
}
