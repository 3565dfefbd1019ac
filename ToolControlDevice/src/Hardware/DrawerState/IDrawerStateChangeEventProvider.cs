using System;

namespace ToolControlDevice.Hardware.DrawerState
{
    public interface IDrawerStateChangeEventProvider
    {
        event Action<DrawerStateChangeData> DrawerStateChangedEvent;
        DrawerStateChangeData DrawerStateStatus { get; }
    }
}
