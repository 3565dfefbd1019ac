using System;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.BatteryStatus
{
    public interface IBatteryStatusProvider
    {
        event Action<BatteryControlStatus> BatteryStatusUpdated;
        void SetBatteryEjectMode(bool isEjectMode, Action<CommandResults> resultCallback);
    }
}
