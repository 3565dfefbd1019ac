using System;
using ToolControlHardware;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// The firmware version and checksum each board is expected to run. The bootloaders compare a
    /// board's boot status reply with these and program the board when they differ.
    /// </summary>
    public class FirmwareVersions
    {
        public UInt16 CameraVersion { get; } = FirmwareConsts.CameraVersion;
        public UInt16 CameraChecksum { get; } = FirmwareConsts.CameraChecksum;
        public UInt16 LockBoardVersion { get; } = FirmwareConsts.LockBoardVersion;
        public UInt16 LockBoardChecksum { get; } = FirmwareConsts.LockBoardChecksum;
        public UInt16 BatteryControlVersion { get; } = FirmwareConsts.BatteryControlVersion;
        public UInt16 BatteryControlChecksum { get; } = FirmwareConsts.BatteryControlChecksum;

        public string LogInfo()
        {
            return $"Expected firmware: Camera {CameraVersion:X4}/{CameraChecksum:X4}; " +
                $"LockBoard {LockBoardVersion:X4}/{LockBoardChecksum:X4}; " +
                $"BatteryControl {BatteryControlVersion:X4}/{BatteryControlChecksum:X4}";
        }
    }
}
