using System;
using Common;
using ToolControlDevice.Hardware.Locker;

namespace ToolControlDevice.Hardware.DoorStatus
{
    /// <summary>
    /// The locker door as the screens show it: once the hardware layer is initialized, it follows
    /// the door status the hardware reports (the locker's counterpart of DrawerStateMonitor).
    /// </summary>
    public class DoorStateMonitor : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDeviceInfo mInfo;
        private ILockerHAL mHardwareLayer;

        public DoorStateMonitor(IDeviceInfo info)
        {
            mInfo = info;
        }

        public bool IsClosed { get; private set; } = true;

        public bool IsLocked { get; private set; } = true;

        public void HardwareLayerInitialized(ILockerHAL hardwareLayer)
        {
            mHardwareLayer = hardwareLayer;
            if (mHardwareLayer.DoorStatusInterface != null)
            {
                mHardwareLayer.DoorStatusInterface.DoorStatusUpdated += OnDoorStatusUpdated;
            }
        }

        private void OnDoorStatusUpdated(DoorStatusData status)
        {
            IsClosed = status.IsClosed;
            IsLocked = status.IsLocked;
            OnPropertyChanged(nameof(IsClosed));
            OnPropertyChanged(nameof(IsLocked));
        }

        public void Dispose()
        {
            if (mHardwareLayer?.DoorStatusInterface != null)
            {
                mHardwareLayer.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdated;
            }
        }
    }
}
