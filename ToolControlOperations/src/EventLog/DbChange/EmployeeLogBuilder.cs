using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Audit entries for changes to an employee's own record. Like the badge entries they are
    /// found through the affected employee and that employee's home location (AffectedEmployeeId
    /// and ParentAffEmpID); employeeId is the one who made the change.
    /// </summary>
    public static class EmployeeLogBuilder
    {
        private static WcfEventLog Build(LogActions action, DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId, string data = null)
        {
            return new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
                Data = data
            };
        }

        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeAdded, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeDeactivated, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeReactivated, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        /// <summary>
        /// The location passed is the one added, so the entry is filed under it.
        /// </summary>
        public static WcfEventLog HomeLocationAdded(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeHomeLocationAdded, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        /// <summary>
        /// The location passed is the one left, so the entry is filed under it.
        /// </summary>
        public static WcfEventLog HomeLocationRemoved(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeHomeLocationRemoved, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        /// <summary>
        /// Carrier, cell phone and image changes record no values.
        /// </summary>
        public static WcfEventLog CarrierChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeCarrierChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog CellPhoneChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeCellPhoneChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog ImageUpdatedChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId)
        {
            return Build(LogActions.EmployeeImageUpdated, eventTime, employeeId, affectedEmployeeId, homeLocationId);
        }

        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId, string nameWas, string nameIs)
        {
            return Build(LogActions.EmployeeNameChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId, EventLog.FormatDataFieldForChange(nameWas, nameIs));
        }

        public static WcfEventLog EmailChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId, string emailWas, string emailIs)
        {
            return Build(LogActions.EmployeeEmailChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId, EventLog.FormatDataFieldForChange(emailWas, emailIs));
        }

        public static WcfEventLog CustomIdChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId, string customIdWas, string customIdIs)
        {
            return Build(LogActions.EmployeeCustomIdChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId, EventLog.FormatDataFieldForChange(customIdWas, customIdIs));
        }

        public static WcfEventLog UsernameChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId, string usernameWas, string usernameIs)
        {
            return Build(LogActions.EmployeeUsernameChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId, EventLog.FormatDataFieldForChange(usernameWas, usernameIs));
        }

        public static WcfEventLog LanguageChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId, string languageWas, string languageIs)
        {
            return Build(LogActions.EmployeeLanguageChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId, EventLog.FormatDataFieldForChange(languageWas, languageIs));
        }

        /// <summary>
        /// The shift ids go in DataIDWas/DataIDIs under DataType Shifts and the names in Data.
        /// </summary>
        public static WcfEventLog ShiftChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int homeLocationId, int? shiftIdWas, int? shiftIdIs, string shiftNameWas, string shiftNameIs)
        {
            var log = Build(LogActions.EmployeeShiftChanged, eventTime, employeeId, affectedEmployeeId, homeLocationId, EventLog.FormatDataFieldForChange(shiftNameWas, shiftNameIs));
            log.DataType = EventLogDataTypes.Shifts;
            log.DataIDWas = shiftIdWas;
            log.DataIDIs = shiftIdIs;
            return log;
        }
    }
}
