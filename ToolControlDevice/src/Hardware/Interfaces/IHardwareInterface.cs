using ToolControlHardware.Communication.Commands;
using System;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IHardwareInterface : IDisposable
    {
        event Action<HardwareCommands, byte[]> MessageReceived;
        event Action<object,bool> ConnectionChangedEvent;

        void CommandSend(HardwareCommands command, byte[] data);
    }
}
