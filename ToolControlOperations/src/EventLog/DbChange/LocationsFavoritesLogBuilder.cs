/*
 * Builds the records for adding a location to, or removing it from, the MyLocations list. Both
 * factories fill the same fields: the location and its parent as source, favoriteLocationId as
 * LocationDestID, and the acting employee. Because eventTime is an optional last parameter it may
 * be omitted, in which case the current UTC time is used.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class LocationsFavoritesLogBuilder {

		public static WcfEventLog Added(Int32 employeeId, Int32 locationId, Int32 parentLocationId, Int32 favoriteLocationId, DateTime? eventTime = null) {
			return new WcfEventLog {
				Action = LogActions.MyLocationsLocationAdded,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				LocationSourceID = locationId,
				ParentSourceID = parentLocationId,
				LocationDestID = favoriteLocationId
			};
		}

		public static WcfEventLog Deleted(Int32 employeeId, Int32 locationId, Int32 parentLocationId, Int32 favoriteLocationId, DateTime? eventTime = null) {
			return new WcfEventLog {
				Action = LogActions.MyLocationsLocationDeleted,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				LocationSourceID = locationId,
				ParentSourceID = parentLocationId,
				LocationDestID = favoriteLocationId
			};
		}

	}

}
