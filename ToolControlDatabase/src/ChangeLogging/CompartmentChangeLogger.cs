/*
 * Turns a compartment update into event log entries. Deletion takes priority, then adding a new
 * compartment, then field-by-field differences. The optional eventTime is passed unchanged to
 * every builder call.
 */
using System;
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging {
	internal static class CompartmentChangeLogger {
		public static List<WcfEventLog> LogChanges(this WcfCompartmentUpdate update, WcfCompartment old, ToolControlSystem.EventLogInfo info, DateTime? eventTime = null) {
			var changes = new List<WcfEventLog>();

			if (update.IsDeleting) {
				// The old record may be null here, so type and tool ID fall back to the update's
				// values.
				changes.Add(CompartmentLogBuilder.Deleted(info, update.CompartmentNumber, old?.Type ?? update.Type, old?.ToolID ?? update.ToolID, eventTime));
			} else if (old == null) {
				changes.Add(CompartmentLogBuilder.Added(info, update.CompartmentNumber, update.Type, update.ToolID, eventTime));
			} else {
				// The removal check runs before the type check and the addition check after it. A
				// tool swap therefore reads as removed under the old type, type changed, then
				// added under the new type.
				if (old.ToolID != update.ToolID) {
					// Going from an empty compartment to a tool logs no removal, only the addition
					// below.
					if (old.ToolID != null) {
						changes.Add(CompartmentLogBuilder.ToolRemoved(info, update.CompartmentNumber, old.Type, old.ToolID.Value, eventTime));
					}
				}
				if (old.Type != update.Type) {
					changes.Add(CompartmentLogBuilder.TypeChanged(info, update.CompartmentNumber, update.Type, old.Type, eventTime));
				}
				if (old.ToolID != update.ToolID) {
					if (update.ToolID != null) {
						changes.Add(CompartmentLogBuilder.ToolAdded(info, update.CompartmentNumber, update.Type, update.ToolID.Value, eventTime));
					}
				}
			}

			return changes;
		}
	}
}
