/*
 * Builds tracking-bag event log records: each public method picks a log action and hands its
 * arguments to one private builder, which fills a WcfEventLog from them and from the device
 * location, employee and session in eventInfo.
 */
using System;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.Events
{
    public static class ToolProcessLogBuilder
    {
        /// <summary>
        /// All tracking-bag records share this layout: the bag id in DataIDIs with data type
        /// TrackingBag, the tag text in Data, and the device location and session taken from
        /// eventInfo.
        /// </summary>
        private static WcfEventLog TrackingBagEventLogBuilder(LogActions action, EventLogInfo eventInfo, DateTime? eventTime, int processId, int trackingBagId, string tag)
        {
            // A null eventTime becomes DateTime.UtcNow when the record is built, so callers
            // logging an earlier event must pass its time to keep it.
            return new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                ProcessID = processId,
                EmployeeId = eventInfo.CurrentEmployeeId,
                LocationDestID = eventInfo.DeviceLocationId,
                ParentDestID = eventInfo.DeviceParentLocationId,
                DataType = EventLogDataTypes.TrackingBag,
                DataIDIs = trackingBagId,
                Data = tag,
                SessionID = eventInfo.SessionID
            };
        }

        public static WcfEventLog TrackingBagTagManuallyConfirmedByUser(EventLogInfo eventInfo, DateTime? eventTime, int processId, int trackingBagId, string tag)
        {
            // The public methods differ only in the LogActions value they pass, so a new
            // tracking-bag event needs just another wrapper of this form.
            return TrackingBagEventLogBuilder(LogActions.TrackingBagManualConfirm, eventInfo, eventTime, processId, trackingBagId, tag);
        }

        public static WcfEventLog TrackingBagPickupCancelled(EventLogInfo eventInfo, DateTime? eventTime, int processId, int trackingBagId, string tag)
        {
            return TrackingBagEventLogBuilder(LogActions.TrackingBagPickupCancelled, eventInfo, eventTime, processId, trackingBagId, tag);
        }

        /// <summary>
        /// Recorded under the TrackingBagNotFound action.
        /// </summary>
        public static WcfEventLog TrackingBagNotInCompartment(EventLogInfo eventInfo, DateTime? eventTime, int processId, int trackingBagId, string tag)
        {
            return TrackingBagEventLogBuilder(LogActions.TrackingBagNotFound, eventInfo, eventTime, processId, trackingBagId, tag);
        }

        public static WcfEventLog TrackingBagTagUnattached(EventLogInfo eventInfo, DateTime? eventTime, int processId, int trackingBagId, string tag)
        {
            // The tag is stored as given, so a null tag gives a record with null Data, since
            // nothing here checks it.
            return TrackingBagEventLogBuilder(LogActions.TrackingBagUnattached, eventInfo, eventTime, processId, trackingBagId, tag);
        }
    }
}
