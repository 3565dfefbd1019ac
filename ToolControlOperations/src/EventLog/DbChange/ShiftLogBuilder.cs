/*
 * Builds WcfEventLog entries for work shift creation, deletion and schedule changes from WcfShift
 * objects. The factories copy Id and Name straight from the shift. TimeChanged uses the private
 * TimeToString helper to render both the old schedule and the one now on the shift. It passes both
 * to EventLog.FormatDataFieldForChangeWithLabel, labelled with the shift name.
 */
using System;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    /// <summary>
    /// Static factories for work shift log entries. Each entry is rooted at
    /// EventLog.ROOT_LOCATION_ID with DataType Shifts. The shift must not be null because its
    /// members are read directly.
    /// </summary>
    public static class ShiftLogBuilder
    {
        /// <summary>
        /// Joins the DayTimeFormatting renderings of day, start and end into "&lt;day&gt;
        /// &lt;start&gt; - &lt;end&gt;", with a space before and after the dash.
        /// </summary>
        private static string TimeToString(int dayCode, int startTime, int endTime)
        {
            return $"{DayTimeFormatting.DayCodeToString(dayCode)} {DayTimeFormatting.TimeToString(startTime)} - {DayTimeFormatting.TimeToString(endTime)}";
        }

        public static WcfEventLog Added(DateTime? eventTime, int employeeId, WcfShift shift)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ShiftAdd,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Shifts,
                DataIDIs = shift.Id,
                Data = shift.Name
            };
        }

        /// <summary>
        /// Unlike Added, the deleted shift's id is stored in DataIDWas, and DataIDIs is left unset.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, WcfShift shift)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ShiftDelete,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Shifts,
                DataIDWas = shift.Id,
                Data = shift.Name
            };
        }

        #region Changes

        /// <summary>
        /// The previous schedule comes from the three int arguments, and the current one is read
        /// from shiftIs. The caller must therefore pass the shift after the change has been
        /// applied, or both sides will show the same times.
        /// </summary>
        public static WcfEventLog TimeChanged(DateTime? eventTime, int employeeId, WcfShift shiftIs, int dayCodeWas, int startTimeWas, int endTimeWas)
        {
            return new WcfEventLog
            {
                Action = ToolControlSystem.Enums.LogActions.ShiftTime,
                EventTime = eventTime == null ? DateTime.UtcNow : eventTime.GetValueOrDefault(),
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = ToolControlSystem.Enums.EventLogDataTypes.Shifts,
                DataIDIs = shiftIs.Id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(shiftIs.Name,
                        TimeToString(dayCodeWas, startTimeWas, endTimeWas),
                        TimeToString(shiftIs.DayCode, shiftIs.StartTime, shiftIs.EndTime))
            };
        }
        #endregion
    }
}
