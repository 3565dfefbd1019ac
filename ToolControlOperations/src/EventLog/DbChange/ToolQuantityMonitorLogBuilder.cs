/*
 * Builds records for changes to a master tool's minimum, maximum, reorder point and reorder
 * quantity at one location. The four public methods differ only in the action they pass to the
 * shared ValueChanged helper. That helper fills the location, parent, master tool id and acting
 * employee, and writes the old and new values to Data.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class ToolQuantityMonitorLogBuilder {

		/// <summary>
		/// A null value on either side is replaced by EventLog.EMPTY_SYMBOL before formatting.
		/// Clearing a maximum of 10 therefore records 10 as the old value and the symbol as the new
		/// one. Non-null values use the current culture's decimal format.
		/// </summary>
		private static WcfEventLog ValueChanged(LogActions action, DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? valueWas, decimal? valueIs) {
			var e = new WcfEventLog {
				Action = action,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				LocationSourceID = locationId,
				ParentSourceID = parentSourceId,
				DataType = EventLogDataTypes.MasterTools,
				DataIDIs = masterToolId,
				Data = EventLog.FormatDataFieldForChange((valueWas?.ToString() ?? EventLog.EMPTY_SYMBOL), (valueIs?.ToString() ?? EventLog.EMPTY_SYMBOL))
			};
			return e;
		}

		public static WcfEventLog MinimumChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? minimumWas, decimal? minimumIs) {
			return ValueChanged(LogActions.ToolMinimumChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, minimumWas, minimumIs);
		}

		public static WcfEventLog MaximumChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? maximumWas, decimal? maximumIs) {
			return ValueChanged(LogActions.ToolMaximumChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, maximumWas, maximumIs);
		}

		public static WcfEventLog ReorderPointChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? reorderPointWas, decimal? reorderPointIs) {
			return ValueChanged(LogActions.ToolReorderPointChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, reorderPointWas, reorderPointIs);
		}

		public static WcfEventLog ReorderQuantityChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? reorderQuantityWas, decimal? reorderQuantityIs) {
			return ValueChanged(LogActions.ToolReorderQuantityChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, reorderQuantityWas, reorderQuantityIs);
		}

	}

}
