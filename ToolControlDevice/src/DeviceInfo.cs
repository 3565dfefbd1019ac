using System;
using System.Collections.Generic;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlOperations;
using Common;

namespace ToolControlDevice
{
    [Flags]
    public enum Condition
    {
        AllGood = 0,
        ToolIssued = 0x01,
        ToolAlert = 0x02,
        DeviceAlert = 0x04,
        UserLoggedIn = 0x08,
        Unlicensed = 0x10,
    }

    public enum DeviceOperatingModes
    {
        Normal = 0,
        DrawerTraining = 1,
        Audit = 2,
        Diagnostics = 3,
    }

    public interface IDeviceInfo : IDisplayManagerInfo
    {
        WcfDevice Device { get; }
        WcfEmployee SessionEmployee { get; }
        WcfLocation DeviceLocation { get; }
        WcfConfig DeviceConfig { get; }
        WcfDeviceParameters DeviceParameters { get; }
        void UpdateCurrentLocation(WcfLocation location = null );
        WcfEventLog SaveEventLogToDatabase(WcfEventLog log);
        List<WcfEventLog> SaveEventLogsToDatabase(List<WcfEventLog> logs);
        void SetSelectedLanguage(Nullable<Languages> language = null);
        bool AdvancedFeaturesEnabled { get; }
    }
}
