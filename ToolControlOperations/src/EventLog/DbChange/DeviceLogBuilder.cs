/*
 * Builds records for changes to a device's default tolerance and its reported PC, OS and hardware
 * details. Each record carries the device's location id and its parent location id. Data holds the
 * old and new values joined by EventLog.FormatDataFieldForChange. Only the tolerance change
 * records an acting employee; the three machine-detail changes leave EmployeeId unset. A missing
 * eventTime becomes the current UTC time.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class DeviceLogBuilder {

		public static WcfEventLog DefaultToleranceChanged(DateTime? eventTime,
											Int32 employeeId,
											Int32 locationId,
											Int32 locationParentId,
											String toleranceWas,
											String toleranceIs) {
			return new WcfEventLog {
				Action = LogActions.DefaultToleranceChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				LocationSourceID = locationId,
				ParentSourceID = locationParentId,
				Data = EventLog.FormatDataFieldForChange(toleranceWas, toleranceIs)
			};
		}

		public static WcfEventLog PcInfoChanged(DateTime? eventTime,
											Int32 locationId,
											Int32 locationParentId,
											String pcInfoWas,
											String pcInfoIs) {
			// PC info changes are logged under the DeviceNameChanged action. As in every method
			// here, the was value is passed first and the is value second.
			return new WcfEventLog {
				Action = LogActions.DeviceNameChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				LocationSourceID = locationId,
				ParentSourceID = locationParentId,
				Data = EventLog.FormatDataFieldForChange(pcInfoWas, pcInfoIs)
			};
		}

		public static WcfEventLog OsVersionChanged(DateTime? eventTime,
											Int32 locationId,
											Int32 locationParentId,
											String osVersionWas,
											String osVersionIs) {
			return new WcfEventLog {
				Action = LogActions.DeviceOSVERChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				LocationSourceID = locationId,
				ParentSourceID = locationParentId,
				Data = EventLog.FormatDataFieldForChange(osVersionWas, osVersionIs)
			};
		}

		public static WcfEventLog HwInfoChanged(DateTime? eventTime, 
											Int32 locationId,
											Int32 locationParentId,
											String hwInfoWas,
											String hwInfoIs) {
			return new WcfEventLog {
				Action = LogActions.DeviceHWINFOChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				LocationSourceID = locationId,
				ParentSourceID = locationParentId,
				Data = EventLog.FormatDataFieldForChange(hwInfoWas, hwInfoIs)
			};
		}

	}

}
