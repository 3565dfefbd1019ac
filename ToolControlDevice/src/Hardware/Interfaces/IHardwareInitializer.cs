using System;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IHardwareInitializer
    {
        event Action<string> StatusUpdated;
        void Start(Action<ConditionInfo> callback);
    }
}
