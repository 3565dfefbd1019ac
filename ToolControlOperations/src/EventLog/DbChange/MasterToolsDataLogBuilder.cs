/*
 * Builds the single record noting that a master tool's signature constants changed. The master
 * tool is named through the MasterTools data type and DataIDIs, the entry is rooted at
 * EventLog.ROOT_LOCATION_ID, and Data carries no old or new values.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class MasterToolsDataLogBuilder {

		public static WcfEventLog SignatureConstantsChanged(DateTime? eventTime, int employeeId, int masterToolId) {
			return new WcfEventLog {
				Action = LogActions.MTSignatureConstantsChanged,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = EventLogDataTypes.MasterTools,
				DataIDIs = masterToolId
			};
		}

	}

}
