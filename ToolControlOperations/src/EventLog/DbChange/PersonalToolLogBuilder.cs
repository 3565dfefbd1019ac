/*
 * Records a personal tool's addition, deletion, owner change and text-field edits, all through one
 * private helper that also fills the acting employee, the owner's parent id and the tool id in
 * DataIDIs. Added and Deleted store the part number as Data, and OwnerChanged stores nothing. The
 * three field edits store the old and new text joined by EventLog.FormatDataFieldForChange.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	/// <summary>
	/// Builds event log entries for personal tools, tagged with the PersonalTool data type and
	/// the owner as the affected employee.
	/// </summary>
	public static class PersonalToolLogBuilder {

		/// <summary>
		/// The only parent id set is ParentAffEmpID, taken from parentOwnerId; no ParentSourceID is
		/// filled, unlike most builders here. Data defaults to null when a caller passes none.
		/// </summary>
		private static WcfEventLog BuildEventLog(LogActions action, DateTime? eventTime, int employeeId, int ownerId, int parentOwnerId, int id, string data = null) {

			return new WcfEventLog {
				Action = action,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				AffectedEmployeeId = ownerId,
				ParentAffEmpID = parentOwnerId,
				DataType = EventLogDataTypes.PersonalTool,
				DataIDIs = id,
				Data = data
			};
		}

		public static WcfEventLog Added(DateTime? eventTime, int employeeId, int ownerId, int parentOwnerId, int id, string partnumber) {
			return BuildEventLog(LogActions.ToolListArchiveToolAdded, eventTime, employeeId, ownerId, parentOwnerId, id, partnumber);
		}

		public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int ownerId, int parentOwnerId, int id, string partnumber) {
			return BuildEventLog(LogActions.ToolListArchiveToolDeleted, eventTime, employeeId, ownerId, parentOwnerId, id, partnumber);
		}

		public static WcfEventLog OwnerChanged(DateTime? eventTime, int employeeId, int ownerId, int parentOwnerId, int id) {
			return BuildEventLog(LogActions.ToolListArchivePmEmployeeChanged, eventTime, employeeId, ownerId, parentOwnerId, id);
		}

		/// <summary>
		/// The public signatures take the new value before the old one, and these calls swap them
		/// back into was, is order. For example, valueIs "B" and valueWas "A" are formatted with A
		/// as the old value and B as the new.
		/// </summary>
		public static WcfEventLog PartNumberChanged(DateTime? eventTime, int employeeId, int ownerId, int parentOwnerId, int id, string valueIs, string valueWas) {
			return BuildEventLog(LogActions.ToolListArchivePartNumberChanged, eventTime, employeeId, ownerId, parentOwnerId, id, EventLog.FormatDataFieldForChange(valueWas, valueIs));
		}

		public static WcfEventLog DescriptionChanged(DateTime? eventTime, int employeeId, int ownerId, int parentOwnerId, int id, string valueIs, string valueWas) {
			return BuildEventLog(LogActions.ToolListArchiveDescriptionChanged, eventTime, employeeId, ownerId, parentOwnerId, id, EventLog.FormatDataFieldForChange(valueWas, valueIs));
		}					

		public static WcfEventLog NotesChanged(DateTime? eventTime, int employeeId, int ownerId, int parentOwnerId, int id, string valueIs, string valueWas) {
			return BuildEventLog(LogActions.ToolListArchiveNotesChanged, eventTime, employeeId, ownerId, parentOwnerId, id, EventLog.FormatDataFieldForChange(valueWas, valueIs));
		}

	}

}
