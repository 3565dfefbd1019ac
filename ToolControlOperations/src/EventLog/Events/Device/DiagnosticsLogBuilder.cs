/*
 * Builds device event log records for diagnostics and maintenance outcomes, with one method per
 * event kind: antenna diagnostics, entering and leaving diagnostics mode, hard-drive cache repair,
 * forced hardware reinitialisation, restoring a corrupt database and low disk space cleanup. Every
 * method passes the matching LogActions value, the optional event time and any details text to
 * CreateEventLogDevice on the supplied EventLogInfo. It then returns that WcfEventLog unchanged.
 * Methods without a details parameter call the overload that takes no text.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events.Device
{
    public static class DiagnosticsLogBuilder
    {
        /// <summary>
        /// The results string is passed through as the record's detail text, and eventTime stays
        /// null unless the caller supplies one.
        /// </summary>
        public static WcfEventLog AntennaDiagnostics(EventLogInfo deviceInfo, string results, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceAntennaDiagnostics, eventTime, results);
        }

        public static WcfEventLog DiagnosticsModeStarted(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceDiagnosticsModeEntered, eventTime, details);
        }

        public static WcfEventLog DiagnosticsModeEnded(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceDiagnosticsModeExited, eventTime, details);
        }

        /// <summary>
        /// The success outcome carries no detail text, while the matching failure builder below
        /// takes a details string for the reason.
        /// </summary>
        public static WcfEventLog DeviceHardDriveCacheRepairSucceeded(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceHardDriveCacheRepairSucceeded, eventTime);
        }
        
        public static WcfEventLog DeviceHardDriveCacheRepairFailed(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceHardDriveCacheRepairFailed, eventTime, details);
        }

        public static WcfEventLog DeviceHardDriveCacheIgnored(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceHardDriveCacheIgnored, eventTime);
        }

        /// <summary>
        /// Like the cache-ignored and space-ignored builders, this records only the action and time
        /// for the device.
        /// </summary>
        public static WcfEventLog HardwareReinitForced(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceHardwareReinitForced, eventTime);
        }

        public static WcfEventLog CorruptDbRestoredFromBackup(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceCorruptDbRestoreFromBackup, eventTime);
        }
        
        public static WcfEventLog DeviceHardDriveSpaceCleaned(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceHardDriveSpaceLowCleanedUp, eventTime);
        }
        
        public static WcfEventLog DeviceHardDriveSpaceCleanFailed(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceHardDriveSpaceLowCleanupFailed, eventTime, details);
        }

        public static WcfEventLog DeviceHardDriveSpaceIgnored(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(ToolControlSystem.Enums.LogActions.DeviceHardDriveSpaceLowIgnored, eventTime);
        }
    }
}
