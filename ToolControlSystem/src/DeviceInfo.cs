/*
 * Immutable description of one device model: part number, display text, location type, battery
 * setup, camera count, hardware generation and an emulator flag. The constructor fixes every
 * value, and each is exposed read-only. SerialNumberValidator's model table creates these objects
 * and returns the same instances on every lookup.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem
{
    public class DeviceInfo
    {
        public enum HardwareVersionTypes { Gen1, Hybrid_Gen1_Gen2, Gen2, Gen3, Gen3b, Gen4, Autocrib, NoHardware }

        public string DefaultPartNumber { get; }
        public string DefaultDescription { get; }
        public LocationTypes Type { get; }
        public BatteryControlConfig BatteryConfig { get; }
        public int NumCameras { get; }
        public HardwareVersionTypes HardwareVersion { get; }
        public bool IsEmulator { get; }

        /// <summary>
        /// isEmulator defaults to false; in the serial-number table only the simulator and emulator
        /// entries pass true.
        /// </summary>
        public DeviceInfo(string pn, string desc, LocationTypes type, BatteryControlConfig batteryConfiguration,
            int numCameras, HardwareVersionTypes hardwareVersion, bool isEmulator = false)
        {
            this.DefaultPartNumber = pn;
            this.DefaultDescription = desc;
            this.Type = type;
            this.BatteryConfig = batteryConfiguration;
            this.NumCameras = numCameras;
            this.HardwareVersion = hardwareVersion;
            this.IsEmulator = isEmulator;
        }
        
    }
}
