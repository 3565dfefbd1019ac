/*
 * Builds WcfEventLog records for changes to user profiles, with one static factory per kind of
 * change; each factory only creates and returns the entry. Every entry has DataType Profiles and
 * ParentSourceID EventLog.ROOT_LOCATION_ID. Each entry takes the caller's eventTime, or
 * DateTime.UtcNow when that is null. Before-and-after text is combined by
 * EventLog.FormatDataFieldForChange, and permission entries use FormatDataFieldForNameWithLabel.
 * The changed profile goes in DataIDIs; migration and granting entries also fill DataIDWas with a
 * second profile id.
 */
using System;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public static class ProfileLogBuilder
    {
        /// <summary>
        /// Records a profile creation, with the bare profile name as Data. An employeeId of -1 is
        /// stored as a null EmployeeId, so 5 stays 5 but -1 becomes null and the entry names no
        /// employee.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int profileId, string profileName)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfileAdd,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId == -1 ? (int?)null : employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = profileName
            };
        }

        /// <summary>
        /// Unlike Added, employeeId is copied unchanged, so -1 reaches the log as -1. The deleted
        /// profile's id goes into DataIDIs, not DataIDWas.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int profileId, string profileName)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfileDelete,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = profileName
            };
        }

        /// <summary>
        /// The old profile id lands in DataIDWas and the new one in DataIDIs. Data pairs the old
        /// and new names through FormatDataFieldForChange, and employeeId is stored as given.
        /// </summary>
        public static WcfEventLog Migrated(DateTime? eventTime, int employeeId, int profileId, int newProfileId, string profileName, string newProfileName)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfileMigrate,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDWas = profileId,
                DataIDIs = newProfileId,
                Data = EventLog.FormatDataFieldForChange(profileName, newProfileName)
            };
        }

        #region Changes

        /// <summary>
        /// The profile keeps its id, so only DataIDIs is set. Data carries the old and new names
        /// formatted as a change, in that order.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int profileId, string profileNameWas, string profileNameIs)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfileRenamed,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = EventLog.FormatDataFieldForChange(profileNameWas, profileNameIs)
            };
        }

        /// <summary>
        /// The Permissions member's name is the label and the profile name is the value.
        /// Enum.GetName returns null for a task value that matches no defined member, so such a
        /// value gives a null label. A -1 employeeId becomes null, as in Added.
        /// </summary>
        public static WcfEventLog PermissionEnabled(DateTime? eventTime, int employeeId, int profileId, string profileName, ToolControlSystem.Enums.Permissions task)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfilePermissionEnable,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId == -1 ? (int?)null : employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = EventLog.FormatDataFieldForNameWithLabel(Enum.GetName(typeof(ToolControlSystem.Enums.Permissions), task), profileName)
            };
        }

        /// <summary>
        /// Same fields as PermissionEnabled; only the ProfilePermissionDisable action differs.
        /// </summary>
        public static WcfEventLog PermissionDisabled(DateTime? eventTime, int employeeId, int profileId, string profileName, ToolControlSystem.Enums.Permissions task)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfilePermissionDisable,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId == -1 ? (int?)null : employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = EventLog.FormatDataFieldForNameWithLabel(Enum.GetName(typeof(ToolControlSystem.Enums.Permissions), task), profileName)
            };
        }

        /// <summary>
        /// DataIDWas here holds the target profile's id, not an earlier value.
        /// FormatDataFieldForChange receives the granting profile's name first and the target's
        /// name second.
        /// </summary>
        public static WcfEventLog ProfileGrantingEnabled(DateTime? eventTime, int employeeId, int profileId, int targetProfileId, string profileName, string targetProfileName)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfileProfileGrantingEnable,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId == -1 ? (int?)null : employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                DataIDWas = targetProfileId,
                Data = EventLog.FormatDataFieldForChange(profileName, targetProfileName)
            };
        }

        /// <summary>
        /// Same field layout as ProfileGrantingEnabled, so only Action tells the two entries apart.
        /// </summary>
        public static WcfEventLog ProfileGrantingDisabled(DateTime? eventTime, int employeeId, int profileId, int targetProfileId, string profileName, string targetProfileName)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfileProfileGrantingDisable,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId == -1 ? (int?)null : employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                DataIDWas = targetProfileId,
                Data = EventLog.FormatDataFieldForChange(profileName, targetProfileName)
            };
        }

        /// <summary>
        /// Takes no employee id, so EmployeeId is always null. Data is the profile name alone.
        /// </summary>
        public static WcfEventLog ProtectedBitCorrection(DateTime? eventTime, int profileId, string profileName)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ProfileProtectedBitCorrection,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = null,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Profiles,
                DataIDIs = profileId,
                Data = profileName
            };
        }

        #endregion
    }
}
