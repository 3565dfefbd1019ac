using System;
using Common;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// Brings the RFID tag reader back after a read failed: the reader is closed and taken from
    /// the HAL, and the HAL's tag reader initializer connects and configures it again under the
    /// initialization overlay. The callback gets true once the reader is back; otherwise the
    /// failure is shown first.
    /// </summary>
    public class TagInterfaceRepair
    {
        private readonly IDeviceInfo mInfo;
        private readonly Action<bool> mCallback;

        public TagInterfaceRepair(IDeviceInfo info, ILockerHAL hal, Action<bool> callback)
        {
            mInfo = info;
            mCallback = callback;

            hal.TagReaderInterface?.Dispose();
            hal.TagReaderInterface = null;

            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new HardwareInitializerOverlayVM(
                hal.GetTagReaderInitializer(),
                OnTagReaderInitializeResult,
                GUIStrings.RfidReader));
        }

        private void OnTagReaderInitializeResult(ConditionInfo result)
        {
            Log.Write(result);
            if (result.Condition != ConditionCodes.Success)
            {
                new MessageOverlayVM(result.DevInfo(), mInfo).Launch();
            }
            mCallback?.Invoke(result.Condition == ConditionCodes.Success);
        }
    }
}
