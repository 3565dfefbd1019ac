/*
 * Builds certification event log entries from custom text alone, taking one of three branches.
 * With no old record, each non-blank language string of the update is logged as added. With the
 * Delete flag set, each non-blank string of the old record is logged as deleted. Otherwise each
 * language whose text differs is logged as a name change.
 */
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging {
	public static class CertificationChangeLogger {
		public static List<WcfEventLog> LogChanges(this WcfCertification update, WcfCertification old, LogInfo info) {
			var changes = new List<WcfEventLog>();

			// A null old record takes this branch even if Delete is set, so such an update logs
			// additions, not deletions.
			if(old == null) {
				if(update.CustomText != null) {
					foreach(var customTextInfo in update.CustomText.LogActiveStrings()) {
						changes.Add(CertificationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, customTextInfo.Language, customTextInfo.NewText));
					}
				}
			} else if (update.Delete) {
				// Deletions list the old record's strings, because those are the values being
				// removed.
				if (old.CustomText != null) {
					foreach(var customTextInfo in old.CustomText.LogActiveStrings()) {
						changes.Add(CertificationLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, customTextInfo.Language, customTextInfo.NewText));
					}
				}
			} else {
				if(update.CustomText != null && old.CustomText != null) {
					foreach (var changeInfo in update.CustomText.LogChanges(old.CustomText)) {
						changes.Add(CertificationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, changeInfo.Language, changeInfo.OldText, changeInfo.NewText));
					}
				}
			}

			return changes;
		}
	}
}
