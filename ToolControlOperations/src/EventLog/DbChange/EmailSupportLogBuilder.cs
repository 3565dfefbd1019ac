/*
 * Builds a client error-report record with the current UTC time, no employee,
 * EventLog.ROOT_LOCATION_ID as both source and parent location, and the caller's text as Data.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class EmailSupportLogBuilder {

		public static WcfEventLog ReportError(string data) {
			return new WcfEventLog {
				Action = LogActions.ClientReportError,
				EventTime = DateTime.UtcNow,
				LocationSourceID = EventLog.ROOT_LOCATION_ID,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				Data = data
			};
		}

	}

}
