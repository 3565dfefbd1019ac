/*
 * Builds records for adding, changing and deleting an employee token, with the acting employee in
 * EmployeeId and the token holder in AffectedEmployeeId. Add and Update go through the
 * six-argument overload, which turns the two date strings into a single Data text. Delete calls
 * the five-argument overload directly with null, so its Data stays null.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class EmployeeTokenLogBuilder {

		private static WcfEventLog BuildLog(LogActions action, DateTime? eventTime, int employeeId, int affectedEmployeeId, string validFrom, string validTo) {
			// The dates are inserted exactly as given, between localized labels and a UTC suffix.
			// For example, validFrom "A" and validTo "B" yield "<ValidFrom label>: A (UTC) -
			// <ValidTo label>: B (UTC)", so callers should pass UTC text for the labels to hold
			// true.
			return BuildLog(action, eventTime, employeeId, affectedEmployeeId, GUIStrings.ValidFrom + ": " + validFrom + " (UTC) - " + GUIStrings.ValidTo + ": " + validTo + " (UTC)");
		}

		private static WcfEventLog BuildLog(LogActions action, DateTime? eventTime, int employeeId, int affectedEmployeeId, string data) {
			return new WcfEventLog {
				Action = action,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				AffectedEmployeeId = affectedEmployeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				Data = data,
			};
		}

		public static WcfEventLog Add(DateTime? eventTime, int employeeId, int affectedEmployeeId, string validFrom, string validTo) {
			return BuildLog(LogActions.EmployeeTokenAdded, eventTime, employeeId, affectedEmployeeId, validFrom, validTo);
		}

		public static WcfEventLog Update(DateTime? eventTime, int employeeId, int affectedEmployeeId, string validFrom, string validTo) {
			return BuildLog(LogActions.EmployeeTokenChanged, eventTime, employeeId, affectedEmployeeId, validFrom, validTo);
		}

		public static WcfEventLog Delete(DateTime? eventTime, int employeeId, int affectedEmployeeId) {
			return BuildLog(LogActions.EmployeeTokenDeleted, eventTime, employeeId, affectedEmployeeId, null);
		}

	}

}
