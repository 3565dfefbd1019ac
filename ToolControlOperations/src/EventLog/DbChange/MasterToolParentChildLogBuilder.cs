/*
 * Builds records for linking and unlinking a child master tool to a parent, and for changing the
 * link's minimum and reload quantities. Every factory stores the child id in DataIDWas and the
 * parent id in DataIDIs under the MasterTools data type, and roots the entry at
 * EventLog.ROOT_LOCATION_ID. Every factory also maps an employeeId of -1 to a null EmployeeId, so
 * callers with no acting employee pass -1, while 0 is stored as an id.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class MasterToolParentChildLogBuilder {

		public static WcfEventLog Added(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId) {
			return new WcfEventLog {
				Action = LogActions.MTParentChildAdded,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId == -1 ? (Int32?)null : employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				LocationGenericID = locationGenericId,
				DataType = EventLogDataTypes.MasterTools,
				DataIDWas = childId,     // the child is the old data
				DataIDIs = parentId      // the parent is the new data
			};
		}

		public static WcfEventLog Removed(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId) {
			return new WcfEventLog {
				Action = LogActions.MTParentChildRemoved,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId == -1 ? (Int32?)null : employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				LocationGenericID = locationGenericId,
				DataType = EventLogDataTypes.MasterTools,
				DataIDWas = childId,     // the child is the old data
				DataIDIs = parentId      // the parent is the new data
			};
		}

		public static WcfEventLog MinQuantityChanged(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId, string minQuantityCustomText, decimal quantityWas, decimal quantityIs) {

			// A previous quantity of 0 is shown as an empty string. For example, was 0 and is 5
			// give "" and "5", while was 3 and is 5 give "3" and "5".
			var minQuantityWasFormatted = quantityWas == 0 ? String.Empty : quantityWas.ToString();
			// The new quantity is always written, even when it is 0. decimal.ToString uses the
			// current culture, so a value of 2.5 may appear as 2,5.
			var minQuantityIsFormatted = quantityIs.ToString();

			return new WcfEventLog {
				Action = LogActions.MTParentChildMinQuantityChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId == -1 ? (Int32?)null : employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				LocationGenericID = locationGenericId,
				DataType = EventLogDataTypes.MasterTools,
				DataIDWas = childId,     // the child is the old data
				DataIDIs = parentId,     // the parent is the new data
				Data = EventLog.FormatDataFieldForChangeWithLabel(minQuantityCustomText, minQuantityWasFormatted, minQuantityIsFormatted)
			};
		}

		public static WcfEventLog ReloadQuantityChanged(DateTime? eventTime,
														int employeeId,
														int parentId,
														int childId,
														int? locationGenericId,
														string reloadQuantityCustomText,
														decimal? quantityWas,
														decimal? quantityIs) {

			// Here the quantities are nullable and only null becomes empty. Unlike the minimum
			// case, a 0 on either side is written as "0".
			var reloadQuantityWasFormatted = !quantityWas.HasValue ? String.Empty : quantityWas.ToString();
			var reloadQuantityIsFormatted = !quantityIs.HasValue ? String.Empty : quantityIs.ToString();

			return new WcfEventLog {
				Action = LogActions.MTParentChildReloadQuantityChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId == -1 ? (Int32?)null : employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				LocationGenericID = locationGenericId,
				DataType = EventLogDataTypes.MasterTools,
				DataIDWas = childId,     // the child is the old data
				DataIDIs = parentId,     // the parent is the new data
				Data = EventLog.FormatDataFieldForChangeWithLabel(reloadQuantityCustomText, reloadQuantityWasFormatted, reloadQuantityIsFormatted)
			};

		}

	}

}
