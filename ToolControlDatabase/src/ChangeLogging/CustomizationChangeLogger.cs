/*
 * Logs a customization being added, deleted, renamed, or having its data changed. Values are read
 * from the update's Customization, not the old record.
 */
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging {
	public static class CustomizationChangeLogger {
		public static List<WcfEventLog> LogChanges(this WcfCustomizationUpdate update, WcfCustomization old, LogInfo info) {
			var changes = new List<WcfEventLog>();

			// An add is logged only when the update is not a delete, so a delete with no old
			// record logs just the deletion.
			if (old == null && !update.Delete) {
				changes.Add(CustomizationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Customization.ID, update.Customization.Name));
			}
			if (update.Delete) {
				changes.Add(CustomizationLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Customization.ID, update.Customization.Name));
			} else if (old != null) {
				if (old.Name != update.Customization.Name) {
					// The fixed Name GUI string is passed as the label of the changed field.
					changes.Add(CustomizationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Customization.ID, ToolControlSystem.LocalizedText.GUIStrings.Name, old.Name, update.Customization.Name));
				}
				// Any difference in SerializedData gives one DataChanged entry, which records the
				// name but not the old or new data.
				if (old.SerializedData != update.Customization.SerializedData) {
					changes.Add(CustomizationLogBuilder.DataChanged(info.LogTime, info.EmployeeId, update.Customization.ID, update.Customization.Name));
				}
			}

			return changes;
		}
	}
}
