using System;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IHardwareCommandExecuter : IDisposable
    {
        void SendCommandToDevice(IHardwareCommandProvider provider);
    }
}
