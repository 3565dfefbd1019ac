/*
 * Builds the records for a user adding or deleting a tracking bag. Both fill the TrackingBag data
 * type, the bag id in DataIDIs, its tag as Data, the acting employee and EventLog.ROOT_LOCATION_ID
 * as parent. Both use the current UTC time when eventTime is null.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class TrackingBagLogBuilder {

		public static WcfEventLog AddedByUser(DateTime? eventTime,
											  Int32 employeeId,
											  Int32 id,
											  String tag) {
			return new WcfEventLog {
				Action = LogActions.TrackingBagDataAdded,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = EventLogDataTypes.TrackingBag,
				DataIDIs = id,
				Data = tag
			};
		}

		public static WcfEventLog DeletedByUser(DateTime? eventTime,
											  Int32 employeeId,
											  Int32 id,
											  String tag) {
			return new WcfEventLog {
				Action = LogActions.TrackingBagDataDeleted,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = EventLogDataTypes.TrackingBag,
				DataIDIs = id,
				Data = tag
			};
		}

	}

}
