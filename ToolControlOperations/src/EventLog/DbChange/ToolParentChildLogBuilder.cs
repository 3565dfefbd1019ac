/*
 * Builds records for attaching a child tool to, or detaching it from, a parent tool. Both
 * factories put the parent in ToolId and the child in DataIDIs under the Tools data type, instead
 * of the was/is id pair used for master tools. They place the entry at the tool's home location
 * and its parent, and map an employeeId of -1 to a null EmployeeId.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class ToolParentChildLogBuilder {

		public static WcfEventLog Added(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId, int toolHomeLocationId, int toolHomeParentId) {
			return new WcfEventLog {
				Action = LogActions.ToolParentChildAdded,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId == -1 ? (Int32?)null : employeeId,
				LocationSourceID = toolHomeLocationId,
				ParentSourceID = toolHomeParentId,
				LocationGenericID = locationGenericId,
				ToolId = parentId,
				DataType = EventLogDataTypes.Tools,
				DataIDIs = childId
			};
		}

		public static WcfEventLog Removed(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId, int toolHomeLocationId, int toolHomeParentId) {
			return new WcfEventLog {
				Action = LogActions.ToolParentChildRemoved,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId == -1 ? (Int32?)null : employeeId,
				LocationSourceID = toolHomeLocationId,
				ParentSourceID = toolHomeParentId,
				LocationGenericID = locationGenericId,
				ToolId = parentId,
				DataType = EventLogDataTypes.Tools,
				DataIDIs = childId
			};
		}

	}

}
