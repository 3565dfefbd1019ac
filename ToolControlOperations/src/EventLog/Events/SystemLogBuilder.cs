/*
 * Builds system-wide event log records for employee lockout toggles, errors, custom sound uploads
 * and RFID reader resets. Four of the five methods fill a WcfEventLog directly. They use the
 * current UTC time when no event time is given and set ROOT_LOCATION_ID as the parent source. The
 * reader reset instead delegates to CreateEventLogDevice on the device info, as the device
 * builders do.
 */
using System;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events
{
    public static class SystemLogBuilder
    {
        /// <summary>
        /// Only the locked-out employee is recorded here, whereas the disable builder also records
        /// the acting employee.
        /// </summary>
        public static WcfEventLog EmployeeLockoutAdminEnabled(DateTime? eventTime, int lockedoutEmployeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IntellitorkLockoutOn,
                EventTime = eventTime ?? DateTime.UtcNow,
                AffectedEmployeeId = lockedoutEmployeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        public static WcfEventLog EmployeeLockoutAdminDisabled(DateTime? eventTime, int employeeId, int lockedoutEmployeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.IntellitorkLockoutOff,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = lockedoutEmployeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }
        /// <summary>
        /// The employee id is nullable, so an error with no acting employee still produces a
        /// record.
        /// </summary>
        public static WcfEventLog Error(DateTime? eventTime, int? employeeId, string problemText)
        {
            return new WcfEventLog()
            {
                Action = LogActions.Error,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                Data = problemText,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        public static WcfEventLog RfidReaderReset(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceAntennaReset, eventTime, details);
        }
        
        /// <summary>
        /// The uploaded file's name is stored as the record's data text.
        /// </summary>
        public static WcfEventLog CustomSoundFileUploaded(DateTime? eventTime, int employeeId, string fileName)
        {
            return new WcfEventLog()
            {
                Action = LogActions.CustomSoundUploadFile,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                Data = fileName,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }
    }
}
