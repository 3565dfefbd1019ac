/*
 * Builds the event-log record for a change of the master tool set as the default for a part
 * number.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange
{
    public class DefaultToolLogBuilder
    {
        #region MasterDefaultChanged

        /// <summary>
        /// There is no location argument: the parent is always EventLog.ROOT_LOCATION_ID and
        /// LocationSourceID stays unset. The part number goes in Data, and either master tool id
        /// may be null when no default existed before or after.
        /// </summary>
        public static WcfEventLog MasterDefaultChanged(DateTime? eventTime, int employeeId, string defaultPartNumber, int? masterToolIdWas, int? masterToolIdIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.DefaultSettingChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = masterToolIdWas,
                DataIDIs = masterToolIdIs,
                Data = defaultPartNumber
            };
        }

        #endregion
    }
}
