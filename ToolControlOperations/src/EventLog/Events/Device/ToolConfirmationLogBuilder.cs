/*
 * Builds device event-log records for the outcome of tool confirmation and verification prompts,
 * plus two records for remotely clearing a tool's pending status. Eight of the factories get a
 * base record from EventLogInfo. Tools returned or confirmed go through
 * CreateEventLogForPreviouslyIssuedToolInDevice with destination, parent, generic location and
 * work order. Issue verifications go through CreateEventLogForToolInDevice with only home location
 * and drawer. Each then sets fields on the returned record: AffectedEmployeeId where another
 * employee is named, and for verification outcomes the Verifications data type with the
 * verification id. The two remote-clear factories build the record directly.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events.Device
{
    public static class ToolConfirmationLogBuilder
    {
        /// <summary>
        /// affectedEmployeeId is required here, unlike in ToolInfoConfirmAccepted, so every entry
        /// from this factory names that employee.
        /// </summary>
        public static WcfEventLog ReturnOthersToolConfirmed(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int affectedEmployeeId,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? locationDestId,
            int? locationGenericId,
            string workOrder,
            int? parentDestId)
        {
            // parentDestId is passed before locationGenericId, the reverse of this method's
            // parameter order. Every call to this factory below uses the same order, so keep it
            // when adding one.
            var log = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.DeviceReturnOthersToolConfirmed,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);
            log.AffectedEmployeeId = affectedEmployeeId;
            return log;
        }

        /// <summary>
        /// Matches ReturnOthersToolConfirmed except for the action, so confirmed and declined
        /// entries differ only in that field.
        /// </summary>
        public static WcfEventLog ReturnOthersToolDeclined(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int affectedEmployeeId,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? locationDestId,
            int? locationGenericId,
            string workOrder,
            int? parentDestId)
        {
            var log = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.DeviceReturnOthersToolDeclined,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);
            log.AffectedEmployeeId = affectedEmployeeId;
            return log;
        }

        /// <summary>
        /// secondEmployeeId goes into AffectedEmployeeId and may be null.
        /// </summary>
        public static WcfEventLog ToolReturnVerificationConfirmed(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? locationDestId,
            int? locationGenericId,
            string workOrder,
            int? secondEmployeeId,
            int? parentDestId,
            int? verificationId)
        {
            var log = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.DeviceReturnedVerifyToolConfirmed,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);
            log.AffectedEmployeeId = secondEmployeeId;
            // These assignments follow the factory call and overwrite any DataType and DataIDIs it
            // set, so the entry is keyed by verificationId, which may itself be null.
            log.DataType = EventLogDataTypes.Verifications;
            log.DataIDIs = verificationId;
            return log;
        }

        /// <summary>
        /// Takes no second employee, so AffectedEmployeeId is left as the factory set it.
        /// </summary>
        public static WcfEventLog ToolReturnVerificationDeclined(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? locationDestId,
            int? locationGenericId,
            string workOrder,
            int? parentDestId,
            int? verificationId)
        {
            var log = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.DeviceReturnedVerifyToolDeclined,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);
            log.DataType = EventLogDataTypes.Verifications;
            log.DataIDIs = verificationId;
            return log;
        }

        /// <summary>
        /// affectedEmployeeId is nullable here but required in ToolInfoConfirmDeclined; a null
        /// leaves AffectedEmployeeId null.
        /// </summary>
        public static WcfEventLog ToolInfoConfirmAccepted(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int? affectedEmployeeId,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? locationDestId,
            int? locationGenericId,
            string workOrder,
            int? parentDestId)
        {
            var log = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.DeviceToolInfoConfirmAccepted,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);
            log.AffectedEmployeeId = affectedEmployeeId;
            return log;
        }

        public static WcfEventLog ToolInfoConfirmDeclined(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int affectedEmployeeId,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? locationDestId,
            int? locationGenericId,
            string workOrder,
            int? parentDestId)
        {
            var log = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.DeviceToolInfoConfirmDeclined,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);
            log.AffectedEmployeeId = affectedEmployeeId;
            return log;
        }

        /// <summary>
        /// Uses the simpler factory, which takes only home location and drawer; no destination,
        /// generic location, parent or work order is passed.
        /// </summary>
        public static WcfEventLog ToolIssueVerificationConfirmed(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? secondEmployeeId,
            int? verificationId)
        {
            var log = eventInfo.CreateEventLogForToolInDevice(
                LogActions.DeviceIssueVerifyToolConfirmed,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer);
            log.AffectedEmployeeId = secondEmployeeId;
            log.DataType = EventLogDataTypes.Verifications;
            log.DataIDIs = verificationId;
            return log;
        }

        /// <summary>
        /// Like ToolReturnVerificationDeclined, this sets no affected employee.
        /// </summary>
        public static WcfEventLog ToolIssueVerificationDeclined(
            EventLogInfo eventInfo,
            DateTime? eventTime,
            int toolId,
            int toolHomeLocationId,
            int? drawer,
            int? verificationId)
        {
            var log = eventInfo.CreateEventLogForToolInDevice(
                LogActions.DeviceIssueVerifyToolDeclined,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer);
            log.DataType = EventLogDataTypes.Verifications;
            log.DataIDIs = verificationId;
            return log;
        }

        /// <summary>
        /// Built without EventLogInfo, so the caller supplies source, parent and employee directly.
        /// DataIDIs is the fixed value 29 under the Pockets data type rather than a caller-given
        /// id; the confirm-status factory below uses a different fixed value in the same field.
        /// </summary>
        public static WcfEventLog RemoteClearNeedsVerificationStatus(
            DateTime? eventTime,
            int locationSourceId,
            int parentSourceId,
            int employeeId,
            int toolId) =>
            new WcfEventLog
            {
                Action = LogActions.ToolRemoteClearNeedsVerificationStatus,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                ParentSourceID = parentSourceId,
                EmployeeId = employeeId,
                ToolId = toolId,
                DataType = EventLogDataTypes.Pockets,
                DataIDIs = 29
            };

        /// <summary>
        /// Same shape as RemoteClearNeedsVerificationStatus, with its own action and the fixed
        /// DataIDIs value 16.
        /// </summary>
        public static WcfEventLog RemoteClearNeedsConfirmStatus(
            DateTime? eventTime,
            int locationSourceId,
            int parentSourceId,
            int employeeId,
            int toolId) =>
            new WcfEventLog
            {
                Action = LogActions.ToolRemoteClearNeedsConfirmStatus,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                ParentSourceID = parentSourceId,
                EmployeeId = employeeId,
                ToolId = toolId,
                DataType = EventLogDataTypes.Pockets,
                DataIDIs = 16
            };
    }
}
