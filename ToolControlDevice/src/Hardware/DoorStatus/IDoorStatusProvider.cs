using System;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.DoorStatus
{
    public interface IDoorStatusProvider
    {
        event Action<DoorStatusData> DoorStatusUpdated;
        void UnlockDoor(Action<CommandResults> callback);
        void DoorStatusRequest(Action<CommandResults> callback);
    }
}
