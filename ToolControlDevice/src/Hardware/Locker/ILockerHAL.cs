using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Commands;
using System;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.BatteryControlBoard;

namespace ToolControlDevice.Hardware.Locker
{
    public interface ILockerHAL : ILockerHalBatteryControlBoard
    {
        ITagReader TagReaderInterface { get; set; }
        IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters);
        IHardwareInitializer GetTagReaderInitializer();

        void Shutdown(int removePowerSeconds, Action<CommandResults> callback);
    }
}
