/*
 * Logs only a change of MasterIdDefault for a part number. A null old record, or a change to any
 * other field, returns an empty list.
 */
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging {
	public static class DefaultToolChangeLogger {
		public static List<WcfEventLog> LogChanges(this WcfDefaultTool update, WcfDefaultTool old, LogInfo info) {
			var changes = new List<WcfEventLog>();
			if (old != null) {
				if (old.MasterIdDefault != update.MasterIdDefault) {
					changes.Add(DefaultToolLogBuilder.MasterDefaultChanged(info.LogTime, info.EmployeeId, update.PartNumber, old.MasterIdDefault, update.MasterIdDefault));
				}
			}

			return changes;
		}
	}
}
