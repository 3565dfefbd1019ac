using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Station-wide settings records are attached to EventLog.ROOT_LOCATION_ID and stamped with the
    /// current UTC time when no event time is passed. Builders that take an EventLogInfo hand
    /// location and time handling to CreateEventLogDevice instead.
    /// </summary>
    public static class ParameterLogBuilder
    {
        /// <summary>
        /// Builds a single event log representing a change in the diagnostic RFID tag
        /// </summary>
        public static WcfEventLog RFIDDiagnosticTagChanged(EventLogInfo deviceInfo, string tagWas, string tagIs, DateTime? eventTime = null)
        {
            // The device info fills the device-scoped fields, so unlike the root-location builders
            // no employee id is taken here. A null eventTime is passed through unchanged.
            return deviceInfo.CreateEventLogDevice(
                LogActions.DiagnosticRFIDChanged, 
                eventTime, 
                EventLog.FormatDataFieldForChange(tagWas, tagIs)
                );
        }

        /// <summary>
        /// Builds a single event log representing an activation of the maintenance date lockout
        /// </summary>
        public static WcfEventLog MaintenanceDateLockoutEnabled(DateTime? eventTime, int employeeId)
        {
            // No Data is set, because the action alone records that the lockout was switched on.
            return new WcfEventLog
            {
                Action = LogActions.MaintenanceDateLockoutEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
            };
        }

        /// <summary>
        /// Builds a single event log representing a deactivation of the maintenance date lockout
        /// </summary>
        public static WcfEventLog MaintenanceDateLockoutDisabled(DateTime? eventTime, int employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MaintenanceDateLockoutDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to the authentication mode
        /// </summary>
        public static WcfEventLog AuthenticationModeChanged(DateTime? eventTime, int employeeId, string authenticationModeWas, string authenticationModeIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeviceAuthenticationModeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(authenticationModeWas, authenticationModeIs),
            };
        }

        /// <summary>
        /// Builds a single event log representing turning a banner on
        /// </summary>
        public static WcfEventLog DeviceBannerEnabled(DateTime? eventTime, int employeeId, string bannerText)
        {
            // Banner text is free-form and can be long, so it is truncated to fit the data field
            // instead of being written as an old/new pair.
            return new WcfEventLog
            {
                Action = LogActions.DeviceBannerEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.TruncateForDataField(bannerText),
            };
        }

        /// <summary>
        /// Builds a single event log representing a banner being turned off
        /// </summary>
        public static WcfEventLog DeviceBannerDisabled(DateTime? eventTime, int employeeId, string bannerText)
        {
            // The banner text that was showing is kept even though the banner is being turned off,
            // so the record shows which message was removed.
            return new WcfEventLog
            {
                Action = LogActions.DeviceBannerDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.TruncateForDataField(bannerText),
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to the banner text
        /// </summary>
        public static WcfEventLog DeviceBannerChanged(DateTime? eventTime, int employeeId, string bannerTextIs)
        {
            // Only the new text is recorded. A reader needs the previous DeviceBannerChanged or
            // DeviceBannerEnabled record to see the old wording.
            return new WcfEventLog
            {
                Action = LogActions.DeviceBannerChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.TruncateForDataField(bannerTextIs),
            };
        }

        /// <summary>
        /// Builds a single event log representing a change in the shutdown delay for the battery control
        /// </summary>
        public static WcfEventLog DeviceBatteryControlShutdownDelaySecondsChanged(DateTime? eventTime, int employeeId, int shutdownDelayWas, int shutdownDelayIs)
        {
            // The delays are written as plain integer strings with no unit. The seconds unit comes
            // only from the method name, so readers of Data must assume it.
            return new WcfEventLog
            {
                Action = LogActions.DeviceBatteryControlShutdownDelayChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(shutdownDelayWas.ToString(), shutdownDelayIs.ToString()),
            };
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to the device service access
        /// </summary>
        public static WcfEventLog DeviceServiceAccessChanged(DateTime? eventTime, int employeeId)
        {
            // Only the fact of a change is logged, with no before or after values, whatever the
            // service access settings were.
            return new WcfEventLog
            {
                Action = LogActions.DeviceServiceAccessChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to the device service lockout threshold
        /// </summary>
        public static WcfEventLog DeviceServiceLockoutAttemptsChanged(DateTime? eventTime, int employeeId, string lockoutAttemptsWas, string lockoutAttemptsIs)
        {
            // Lockout attempts arrive as strings, so the caller decides how they are formatted.
            // Nothing here checks that they are numeric.
            return new WcfEventLog
            {
                Action = LogActions.DeviceServiceLockoutAttemptsChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(lockoutAttemptsWas, lockoutAttemptsIs),
            };
        }
        
        /// <summary>
        /// Builds a single event log representing a change to the lockout time
        /// </summary>
        public static WcfEventLog LockoutDurationChanged(DateTime? eventTime, int employeeId, string lockoutDurationWas, string lockoutDurationIs)
        {
            // The duration strings are stored exactly as given, unit and format included.
            return new WcfEventLog
            {
                Action = LogActions.LockoutDurationChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(lockoutDurationWas, lockoutDurationIs)
            };
        }

        /// <summary>
        /// Builds a record with no data that marks the device service lockout being switched on, at
        /// the root location.
        /// </summary>
        public static WcfEventLog DeviceServiceLockoutEnabled(DateTime? eventTime, int employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeviceServiceLockoutEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
            };
        }

        /// <summary>
        /// This is the counterpart of DeviceServiceLockoutEnabled and likewise carries no Data.
        /// </summary>
        public static WcfEventLog DeviceServiceLockoutDisabled(DateTime? eventTime, int employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeviceServiceLockoutDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
            };
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to the time length before an issued tool should be past due
        /// </summary>
        public static WcfEventLog IssuedToolsPastDueTimeLengthChanged(DateTime? eventTime, int employeeId, string timeLengthWas, string timeLengthIs)
        {
            // The past-due time length is recorded as the caller-formatted strings, with no
            // parsing or unit normalisation.
            return new WcfEventLog
            {
                Action = LogActions.DeviceIssuedToolsPastDueTimeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(timeLengthWas, timeLengthIs)
            };
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to the from address for the SMTP server
        /// </summary>
        public static WcfEventLog SMTPFromAddressChanged(DateTime? eventTime, int employeeId, string fromAddressWas, string fromAddressIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.SmtpFromAddressChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(fromAddressWas, fromAddressIs)
            };
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to the from display name for the SMTP server
        /// </summary>
        public static WcfEventLog SMTPFromNameChanged(DateTime? eventTime, int employeeId, string fromNameWas, string fromNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.SmtpFromNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(fromNameWas, fromNameIs)
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to the SMTP host
        /// </summary>
        public static WcfEventLog SMTPHostChanged(DateTime? eventTime, int employeeId, string hostNameWas, int hostPortWas, string hostNameIs, int hostPortIs)
        {
            // Host and port are joined into one "host:port" token for each side. For example,
            // "mail.local", 25 and "mail.local", 587 are stored as a change from "mail.local:25"
            // to "mail.local:587". A null host gives ":25".
            return new WcfEventLog
            {
                Action = LogActions.SmtpHostChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(string.Format("{0}:{1}", hostNameWas, hostPortWas), string.Format("{0}:{1}", hostNameIs, hostPortIs))
            };
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to the password for the SMTP server
        /// </summary>
        public static WcfEventLog SMTPPasswordChanged(DateTime? eventTime, int employeeId)
        {
            // The record deliberately has no Data, so neither the old nor the new password ever
            // reaches the event log.
            return new WcfEventLog
            {
                Action = LogActions.SmtpPasswordChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to the username for the SMTP server
        /// </summary>
        public static WcfEventLog SMTPUsernameChanged(DateTime? eventTime, int employeeId, string usernameWas, string usernameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.SmtpUsernameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(usernameWas, usernameIs)
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to the use ssl property of the SMTP host
        /// </summary>
        public static WcfEventLog SMTPUseSslChanged(DateTime? eventTime, int employeeId, bool useSslWas)
        {
            // Only the old value is passed in, and the new value is taken as its negation. So
            // false gives a change from "False" to "True". Calling this when the flag has not
            // actually flipped writes a wrong new value.
            return new WcfEventLog
            {
                Action = LogActions.SmtpUseSslChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(useSslWas.ToString(), (!useSslWas).ToString())
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to the behavior of a tracking bag
        /// </summary>
        public static WcfEventLog TrackingBagAutoCreateChanged(DateTime? eventTime, int employeeId, bool enabled)
        {
            // One method covers both directions by choosing the action from the new state, and no
            // Data is set.
            return new WcfEventLog
            {
                Action = enabled
                    ? LogActions.TrackingBagAutoCreateEnabled
                    : LogActions.TrackingBagAutoCreateDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to the naming device user-defined-field
        /// </summary>
        public static WcfEventLog UserDefinedFieldTitle01Changed(DateTime? eventTime, int employeeId, string titleWas, string titleIs)
        {
            // Title 01 and Title 02 differ only in their action codes. Mixing up which method is
            // called files the change under the wrong field.
            return new WcfEventLog
            {
                Action = LogActions.UdfTitle01Changed,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(titleWas, titleIs)
            };
        }
        /// <summary>
        /// Builds a single event log representing a change to the naming usr-difined-field
        /// </summary>
        public static WcfEventLog UserDefinedFieldTitle02Changed(DateTime? eventTime, int employeeId, string titleWas, string titleIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.UdfTitle02Changed,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(titleWas, titleIs)
            };
        }

        /// <summary>
        /// The seconds are stored as bare integer strings, for example 3 and 5 become the pair "3"
        /// and "5", built through the device-scoped path.
        /// </summary>
        public static WcfEventLog RFIDReadTimeChanged(EventLogInfo deviceInfo, int timeWasSeconds, int timeIsSeconds, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(
                LogActions.RFIDReadTimeChanged,
                eventTime,
                EventLog.FormatDataFieldForChange(timeWasSeconds.ToString(), timeIsSeconds.ToString())
                );
        }

        /// <summary>
        /// ToString on a null int? gives an empty string. So clearing the scanner id logs an empty
        /// new value instead of throwing.
        /// </summary>
        public static WcfEventLog SecondaryBadgeScannerIdChanged(EventLogInfo deviceInfo, int? idWas, int? idIs, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(
                LogActions.SecondaryBadgeScannerIdChanged,
                eventTime,
                EventLog.FormatDataFieldForChange(idWas.ToString(), idIs.ToString())
                );
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to how a tool's main text
        /// </summary>
        public static WcfEventLog ToolDisplayFormattingPrimaryChanged(DateTime? eventTime, int employeeId, string formattingWas, string formattingIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolDisplayFormattingPrimaryChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(formattingWas, formattingIs)
            };
        }

        /// <summary>
        /// Builds a single event log representing a configuration change to how a tool's details/description text
        /// </summary>
        public static WcfEventLog ToolDisplayFormattingDetailsChanged(DateTime? eventTime, int employeeId, string formattingWas, string formattingIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolDisplayFormattingDetailsChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(formattingWas, formattingIs)
            };
        }

        /// <summary>
        /// The caller's preformatted string goes in as Data unchanged. The action reused here is
        /// RFIDReadTimeChanged, so these records share that action code with read-time changes.
        /// </summary>
        public static WcfEventLog RFIDReaderSettingsChanged(EventLogInfo deviceInfo, string logString, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(
                LogActions.RFIDReadTimeChanged,
                eventTime,
                logString
                );
        }

        /// <summary>
        /// Builds a single event log representing a change to this device's format dictionary
        /// </summary>
        public static WcfEventLog BadgeFormattingSet(DateTime? eventTime, int employeeId, DateTime formatTimeStamp)
        {
            // The format timestamp is stored as raw DateTime ticks, which keeps it exact and
            // culture-independent. Readers must rebuild it with new DateTime(ticks), and its Kind
            // is lost.
            return new WcfEventLog
            {
                Action = LogActions.DeviceBadgeFormattingSet,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = formatTimeStamp.Ticks.ToString()
            };
        }

        /// <summary>
        /// Builds a single event log representing a change to this device's format dictionary
        /// </summary>
        public static WcfEventLog BadgeFormattingCleared(DateTime? eventTime, int employeeId, DateTime formatTimeStamp)
        {
            // Like BadgeFormattingSet, this stores the timestamp as ticks, so both records can be
            // matched against the same format version.
            return new WcfEventLog
            {
                Action = LogActions.DeviceBadgeFormattingCleared,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = formatTimeStamp.Ticks.ToString()
            };
        }

    }
}
