/*
 * Compares a location's incoming configuration with the stored one and turns each setting that
 * differs into an event log entry. One extension method on WcfConfig checks the settings in a
 * fixed order and calls one ConfigLogBuilder factory per differing setting. It collects the
 * results into a list, which it returns. Each entry carries the time and employee id from LogInfo
 * plus the location and parent location ids. The local file server check is the only step that
 * reads the database, through the connection held in LogInfo.
 */
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlOperations.EventLog;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Getters;

namespace ToolControlDatabase.ChangeLogging {
	public static class ConfigChangeLogger {
		/// <summary>
		/// update is dereferenced at once, so it must not be null, while old may be null. The
		/// returned list is empty when every compared setting matches, or when a delete arrives
		/// with no stored config.
		/// </summary>
		public static List<WcfEventLog> LogChanges(this WcfConfig update, WcfConfig old, LogInfo info, int locationId, int parentLocationId) {
			var changes = new List<WcfEventLog>();
			// A delete returns early; no setting entries are produced, and nothing is logged if no
			// previous config existed.
			if (update.Delete) {
				if (old != null) {
					// The removal entry takes its location from update.LocationId rather than the
					// locationId argument used by every other entry.
					changes.Add(LocationLogBuilder.ConfigRemoved(info.LogTime, info.EmployeeId, update.LocationId, parentLocationId));
				}
				return changes;
			}

			// With no previous config every setting is logged, giving a full initial snapshot.
			if (old == null || update.ArchiveImageCloseSaved != old.ArchiveImageCloseSaved) {
				// Only the new value goes to this builder, unlike the quality, alert level,
				// language and lock-out entries, which pass both old and new as text.
				changes.Add(ConfigLogBuilder.ArchiveImageClosedSavedChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.ArchiveImageCloseSaved));
			}
			if (old == null || update.ArchiveImageOpenSaved != old.ArchiveImageOpenSaved) {
				changes.Add(ConfigLogBuilder.ArchiveImageOpenSavedChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.ArchiveImageOpenSaved));
			}
			if (old == null || update.ArchiveImageQuality != old.ArchiveImageQuality) {
				// When old is null, old?.ArchiveImageQuality.ToString() yields null, and ??
				// replaces it with EMPTY_SYMBOL. The new value is always rendered with ToString.
				changes.Add(ConfigLogBuilder.ArchiveImageQualityChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.ArchiveImageQuality.ToString() ?? EventLog.EMPTY_SYMBOL, update.ArchiveImageQuality.ToString()));
			}
			if (old == null || update.AudioAlertLevel != old.AudioAlertLevel) {
				changes.Add(ConfigLogBuilder.AudioAlertLevelChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.AudioAlertLevel.ToString() ?? EventLog.EMPTY_SYMBOL, update.AudioAlertLevel.ToString()));
			}
			// The comparison is written old-first here, but it means the same as the update-first
			// checks above.
			if (old == null || old.InactivityTimeoutSeconds != update.InactivityTimeoutSeconds) {
				// Missing old numeric values are logged as 0, while missing text values use
				// EMPTY_SYMBOL.
				changes.Add(ConfigLogBuilder.InactivityTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.InactivityTimeoutSeconds ?? 0, update.InactivityTimeoutSeconds));
			}
			// The mode combines the timeout seconds and the lock flag; a missing old config counts
			// as Off.
			var oldMode = old != null ? ToolControlSystem.Enums.DrawerOpenTimeoutBehaviorExtensions.GetMode(old.DrawerOpenTimeoutSeconds, old.LockAtDrawerOpenTimeout) : DrawerOpenTimeoutBehavior.Disabled;
			// newMode is computed even with no old config. For example, with old null and a
			// Disabled new mode, the modes match, the else branch runs because old is null, and it
			// logs seconds changing from 0 to the new value.
			var newMode = ToolControlSystem.Enums.DrawerOpenTimeoutBehaviorExtensions.GetMode(update.DrawerOpenTimeoutSeconds, update.LockAtDrawerOpenTimeout);
			// A mode change can produce several entries and already includes the new seconds, so
			// the separate seconds entry is logged only when the mode stays the same.
			if (oldMode != newMode) {
				// This builder returns several entries, so they are appended with AddRange.
				changes.AddRange(ConfigLogBuilder.DrawerOpenTimeoutBehaviorChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, oldMode, newMode, update.DrawerOpenTimeoutSeconds));
			} else if (old == null || old.DrawerOpenTimeoutSeconds != update.DrawerOpenTimeoutSeconds) {
				// newMode equals oldMode in this branch, so the entry records the mode the new
				// seconds apply under.
				changes.Add(ConfigLogBuilder.DrawerOpenTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.DrawerOpenTimeoutSeconds ?? 0, update.DrawerOpenTimeoutSeconds, newMode));
			}
			if (old == null || old.CribSessionTimeoutSeconds != update.CribSessionTimeoutSeconds) {
				changes.Add(ConfigLogBuilder.CribSessionTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.CribSessionTimeoutSeconds ?? 0, update.CribSessionTimeoutSeconds));
			}
			if (old == null || old.AdminSessionTimeoutSeconds != update.AdminSessionTimeoutSeconds) {
				changes.Add(ConfigLogBuilder.AdminSessionTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.AdminSessionTimeoutSeconds ?? 0, update.AdminSessionTimeoutSeconds));
			}
			if (old == null || old.PortalSessionTimeoutSeconds != update.PortalSessionTimeoutSeconds) {
				changes.Add(ConfigLogBuilder.PortalSessionTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.PortalSessionTimeoutSeconds ?? 0, update.PortalSessionTimeoutSeconds));
			}
			if (old == null || old.CompleteDrawerOpenForce != update.CompleteDrawerOpenForce) {
				changes.Add(ConfigLogBuilder.CompleteDrawerOpenForceChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.CompleteDrawerOpenForce));
			}
			// Language is logged as text, with EMPTY_SYMBOL standing in when there is no old
			// config.
			if (old == null || old.Language != update.Language) {
				changes.Add(ConfigLogBuilder.LanguageChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.Language.ToString() ?? EventLog.EMPTY_SYMBOL, update.Language.ToString()));
			}
			if (old == null || old.LocalFileServerId != update.LocalFileServerId) {
				// Server paths are looked up through the database connection only when the server
				// id changed, so the entry shows readable paths as well as ids.
				var getter = new WcfLocalFileServerGetter(info.DbConnection);
				// old?.LocalFileServerId is null both when old is missing and when no server was
				// set, so .Value is read only when an id exists. A null lookup result falls back
				// to EMPTY_SYMBOL for the path.
				var oldLFS = old?.LocalFileServerId != null ? getter.GetByPrimaryKey(old.LocalFileServerId.Value) : null;
				var newLFS = update.LocalFileServerId != null ? getter.GetByPrimaryKey(update.LocalFileServerId.Value) : null;
				// The ids themselves stay nullable in the entry, so a missing server is logged as
				// a null id next to EMPTY_SYMBOL as its path.
				changes.Add(ConfigLogBuilder.LocalFileServerChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.LocalFileServerId, update.LocalFileServerId, oldLFS == null ? EventLog.EMPTY_SYMBOL : oldLFS.ServerPath, newLFS == null ? EventLog.EMPTY_SYMBOL : newLFS.ServerPath));
			}
			if (old == null || old.LogOutAlertWarning != update.LogOutAlertWarning) {
				// A missing old warning value is logged as 0, like the timeout settings.
				changes.Add(ConfigLogBuilder.LogOutAlertWarningChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.LogOutAlertWarning ?? 0, update.LogOutAlertWarning));
			}
			if (old == null || old.RequireEmployeeSignature != update.RequireEmployeeSignature) {
				changes.Add(ConfigLogBuilder.RequireEmployeeSignatureChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.RequireEmployeeSignature));
			}
			if (old == null || old.ReturnOthersToolPrompt != update.ReturnOthersToolPrompt) {
				changes.Add(ConfigLogBuilder.ReturnOthersToolPromptChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.ReturnOthersToolPrompt));
			}
			if (old == null || old.VerifyRequires2ndBadge != update.VerifyRequires2ndBadge) {
				changes.Add(ConfigLogBuilder.VerifyRequires2ndBadgeChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.VerifyRequires2ndBadge));
			}
			if (old == null || old.WorkOrderEntryEnabled != update.WorkOrderEntryEnabled) {
				changes.Add(ConfigLogBuilder.WorkOrderEntryEnabledChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.WorkOrderEntryEnabled));
			}
			if(old == null || old.IssuedToolLockOut != update.IssuedToolLockOut) {
				// IssuedToolLockOut is rendered as text with ToString and uses the EMPTY_SYMBOL
				// fallback, like the audio alert level.
				changes.Add(ConfigLogBuilder.IssuedToolLockOutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, old?.IssuedToolLockOut.ToString() ?? EventLog.EMPTY_SYMBOL, update.IssuedToolLockOut.ToString()));
			}
			if(old == null || old.CompleteCribSessionOnBadgeScan != update.CompleteCribSessionOnBadgeScan) {
				changes.Add(ConfigLogBuilder.CompleteCribSessionOnBadgeScanChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.CompleteCribSessionOnBadgeScan));
			}
			if(old == null || old.RequireKitLocationInspection != update.RequireKitLocationInspection) {
				changes.Add(ConfigLogBuilder.RequireKitLocationInspectionChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.RequireKitLocationInspection));
			}
			if(old == null || old.SuppressWorkLocationsPrompt != update.SuppressWorkLocationsPrompt) {
				changes.Add(ConfigLogBuilder.SuppressWorkLocationsPromptChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.SuppressWorkLocationsPrompt));
			}
			if(old == null || old.ToolCribNoAttendantSessions != update.ToolCribNoAttendantSessions) {
				changes.Add(ConfigLogBuilder.ToolCribNoAttendantSessionsChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.ToolCribNoAttendantSessions));
			}
			// The entries are only built here; the caller decides whether and when they are
			// stored.
			return changes;
		}
	}
}
