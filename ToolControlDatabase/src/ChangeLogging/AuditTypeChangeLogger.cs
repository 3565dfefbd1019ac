/*
 * Compares an updated audit type with its previous state and turns each difference into an event
 * log entry stamped with the time and employee from LogInfo. When there is no previous state it
 * logs an add, then compares against a placeholder record, so the new record's settings are
 * reported as changes. Custom text differences come from the CustomText LogChanges extension, and
 * each one becomes its own entry.
 */
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging {
	public static class AuditTypeChangeLogger {
		public static List<WcfEventLog> LogChanges(this WcfAuditType update, WcfAuditType old, LogInfo info) {
			var changes = new List<WcfEventLog>();

			if(old == null) {
				changes.Add(AuditTypeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
				// The placeholder sets DualUser to the opposite of the update, so a dual user
				// entry is always logged for a new record. A tool type of -1 and a confirmation
				// type of None mark "no prior value", and the checks below read them that way.
				old = new WcfAuditType {
					Id = update.Id,
					CustomText = new WcfCustomText(),
					ToolType = (ToolControlSystem.Enums.AuditToolTypes)(-1),
					ConfirmationType = ToolControlSystem.Enums.AuditConfirmationTypes.None,
					DualUser = !update.DualUser,
				};
			}

			if (update.Name != old.Name) {
				changes.Add(AuditTypeLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.Name, update.Name));
			}
			if (update.ToolType != old.ToolType) {
				// A -1 old tool type means there was no earlier value, so the builder gets null as
				// the old value instead of a meaningless enum.
				if((int) old.ToolType != -1) {
					changes.Add(AuditTypeLogBuilder.ToolTypeChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.ToolType, update.ToolType));
				} else {
					changes.Add(AuditTypeLogBuilder.ToolTypeChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, null, update.ToolType));
				}
			}
			if (update.ConfirmationType != old.ConfirmationType) {
				// None is treated the same way: a first confirmation type is logged with a null
				// old value.
				if(old.ConfirmationType != ToolControlSystem.Enums.AuditConfirmationTypes.None) {
					changes.Add(AuditTypeLogBuilder.ConfirmationTypeChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.ConfirmationType, update.ConfirmationType));
				} else {
					changes.Add(AuditTypeLogBuilder.ConfirmationTypeChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, null, update.ConfirmationType));
				}
			}
			// Custom text is compared only when both sides have it; a null on either side logs
			// nothing for text.
			if(update.CustomText != null && old.CustomText != null) {
				foreach (var change in update.CustomText.LogChanges(old.CustomText)) {
					changes.Add(AuditTypeLogBuilder.CustomTextChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, change.Language, change.NewText));
				}
			}
			if (update.DualUser != old.DualUser) {
				changes.Add(AuditTypeLogBuilder.DualAuditChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, update.DualUser));
			}
			// Assume confirm is also logged whenever the old confirmation type was None, even if
			// the flag did not change. For example, if the old record had None and both flags are
			// false, one entry is still added.
			if (update.AssumeConfirm != old.AssumeConfirm || old.ConfirmationType == ToolControlSystem.Enums.AuditConfirmationTypes.None) {
				changes.Add(AuditTypeLogBuilder.AssumeConfirmChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, update.AssumeConfirm));
			}

			return changes;
		}
	}
}
