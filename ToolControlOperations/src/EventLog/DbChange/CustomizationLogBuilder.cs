/*
 * Builds the WcfEventLog records written when a customization entry is added, deleted, renamed or
 * changed. All four factories fill the same shape: the Customizations data type, the customization
 * id in DataIDIs, the acting employee, and EventLog.ROOT_LOCATION_ID as ParentSourceID with no
 * LocationSourceID. A null eventTime falls back to DateTime.UtcNow at the moment of the call, so
 * callers that record a change later should pass the real time.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class CustomizationLogBuilder {

		public static WcfEventLog Added(DateTime? eventTime, Int32 employeeId, Int32 id, String name) {
			return new WcfEventLog {
				Action = LogActions.CustomizationsDataAdded,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = EventLogDataTypes.Customizations,
				DataIDIs = id,
				Data = name
			};
		}

		public static WcfEventLog Deleted(DateTime? eventTime, Int32 employeeId, Int32 id, String name) {
			return new WcfEventLog {
				Action = LogActions.CustomizationsDataDeleted,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = EventLogDataTypes.Customizations,
				DataIDIs = id,
				Data = name
			};
		}

		public static WcfEventLog NameChanged(DateTime? eventTime,
										  Int32 employeeId,
										  Int32 id,
										  String name,
										  String nameWas,
										  String nameIs) {
			// Only the rename packs the old and new names into Data, through the labelled change
			// format with the current name as the label. The other three methods store the plain
			// name, so a rename is the only entry from which the previous value can be read back.
			return new WcfEventLog {
				Action = LogActions.CustomizationsNameChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = EventLogDataTypes.Customizations,
				DataIDIs = id,
				Data = EventLog.FormatDataFieldForChangeWithLabel(name, nameWas, nameIs)
			};
		}

		public static WcfEventLog DataChanged(DateTime? eventTime,
										  Int32 employeeId,
										  Int32 id,
										  String name) {
			return new WcfEventLog {
				Action = LogActions.CustomizationsDataChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = EventLogDataTypes.Customizations,
				DataIDIs = id,
				Data = name
			};
		}

	}

}
