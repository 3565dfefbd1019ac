/*
 * Compares an edited status type with its earlier state and builds one event-log entry for each
 * setting that differs. The single extension method checks booleans, enums, a device bitmask and
 * per-language texts, in that order. Each entry comes from a StatusTypeLogBuilder factory that
 * gets info.LogTime, info.EmployeeId and update.Id, plus the old and new values where the entry
 * records them. Text differences are found by CustomTextChangeLogger, and this method only wraps
 * each result in an entry. The list comes back in check order, and it is empty when nothing
 * differs or when there is no earlier state.
 */
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using Enums = ToolControlSystem.Enums;

namespace ToolControlDatabase.ChangeLogging {
    public static class StatusTypeChangeLogger {
        /// <summary>
        /// Called as an extension on the new state; update must not be null, because its properties
        /// are read straight after the check on old.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfStatusType update, WcfStatusType old, LogInfo info) {
            var logs = new List<WcfEventLog>();
            // A null old means there is nothing to compare against, so no entries are produced at
            // all, not even entries for the settings the new state holds.
            if (old == null)
                return logs;

            // Boolean toggles yield one entry, and the new value chooses between the enabled and
            // disabled builder.
            if (update.BlockSetPresent != old.BlockSetPresent) {
                logs.Add(update.BlockSetPresent
                    ? StatusTypeLogBuilder.BlockSetWhenPresentEnabled(info.LogTime, info.EmployeeId, update.Id)
                    : StatusTypeLogBuilder.BlockSetWhenPresentDisabled(info.LogTime, info.EmployeeId, update.Id));
            }

            // Only this change and the Behavior change pass both old and new values to the
            // builder.
            if (update.Background != old.Background)
                logs.Add(StatusTypeLogBuilder.BackgroundColorChanged(info.LogTime, info.EmployeeId, update.Id, old.Background, update.Background));

            // Behavior values are stored in the entry as their enum names via ToString, not as
            // numbers.
            if (update.Behavior != old.Behavior)
                logs.Add(StatusTypeLogBuilder.BehaviorChanged(info.LogTime, info.EmployeeId, update.Id, old.Behavior.ToString(), update.Behavior.ToString()));

            if (update.ReturnClearPrompt != old.ReturnClearPrompt) {
                logs.Add(update.ReturnClearPrompt
                    ? StatusTypeLogBuilder.ReturnClearPromptEnabled(info.LogTime, info.EmployeeId, update.Id)
                    : StatusTypeLogBuilder.ReturnClearPromptDisabled(info.LogTime, info.EmployeeId, update.Id));
            }

            // A change can yield up to two entries: a disable entry for the old value, then an
            // enable entry for the new one. For example, Blink to Solid gives "blink disabled"
            // followed by "solid enabled". A value other than Blink or Solid adds nothing on its
            // side, so a change between two such values logs nothing.
            if (update.AndonLightBehavior != old.AndonLightBehavior) {
                if (old.AndonLightBehavior == Enums.StatusTypeAndonCustomBehaviors.Blink)
                    logs.Add(StatusTypeLogBuilder.AndonCustomBlinkDisabled(info.LogTime, info.EmployeeId, update.Id));

                if (old.AndonLightBehavior == Enums.StatusTypeAndonCustomBehaviors.Solid)
                    logs.Add(StatusTypeLogBuilder.AndonCustomSolidDisabled(info.LogTime, info.EmployeeId, update.Id));

                if (update.AndonLightBehavior == Enums.StatusTypeAndonCustomBehaviors.Blink)
                    logs.Add(StatusTypeLogBuilder.AndonCustomBlinkEnabled(info.LogTime, info.EmployeeId, update.Id));

                if (update.AndonLightBehavior == Enums.StatusTypeAndonCustomBehaviors.Solid)
                    logs.Add(StatusTypeLogBuilder.AndonCustomSolidEnabled(info.LogTime, info.EmployeeId, update.Id));
            }

            // The old value decides the entry: true becomes a disabled entry, and false becomes an
            // enabled entry.
            if (update.SuppressCustomBehavior != old.SuppressCustomBehavior) {
                if (old.SuppressCustomBehavior)
                    logs.Add(StatusTypeLogBuilder.SuppressAndonCustomDisabled(info.LogTime, info.EmployeeId, update.Id));
                else
                    logs.Add(StatusTypeLogBuilder.SuppressAndonCustomEnabled(info.LogTime, info.EmployeeId, update.Id));
            }

            // SupportedDevices is handled as a bit set, so each device is logged on its own
            // instead of as one whole-value change.
            if (update.SupportedDevices != old.SupportedDevices) {
                // XOR keeps only the bits that differ. For example, old Toolbox|Portal and new
                // Toolbox|RfidLocker give change = Portal|RfidLocker, which yields "locker
                // enabled" and then "portal disabled", and Toolbox yields nothing.
                var change = update.SupportedDevices ^ old.SupportedDevices;
                // For each device bit that changed, its presence in update picks enabled (set) or
                // disabled (cleared). Bits outside the ten checked here never produce entries.
                if ((change & Enums.StatusTypeSupportedDevices.Toolbox) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.Toolbox) == 0)
                        logs.Add(StatusTypeLogBuilder.ToolboxDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.ToolboxDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.RfidLocker) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.RfidLocker) == 0)
                        logs.Add(StatusTypeLogBuilder.LockerDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.LockerDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.ToolCrib) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.ToolCrib) == 0)
                        logs.Add(StatusTypeLogBuilder.ToolCribDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.ToolCribDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.DropOffBox) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.DropOffBox) == 0)
                        logs.Add(StatusTypeLogBuilder.DropOffBoxDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.DropOffBoxDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.Portal) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.Portal) == 0)
                        logs.Add(StatusTypeLogBuilder.PortalDeviceDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.PortalDeviceEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                // The tool-level flags below follow the same pattern as the device flags above,
                // each with its own builder pair.
                if ((change & Enums.StatusTypeSupportedDevices.ToolboxTool) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.ToolboxTool) == 0)
                        logs.Add(StatusTypeLogBuilder.ToolboxToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.ToolboxToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.RfidLockerTool) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.RfidLockerTool) == 0)
                        logs.Add(StatusTypeLogBuilder.LockerToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.LockerToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.ToolCribTool) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.ToolCribTool) == 0)
                        logs.Add(StatusTypeLogBuilder.ToolCribToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.ToolCribToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.DropOffBoxTool) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.DropOffBoxTool) == 0)
                        logs.Add(StatusTypeLogBuilder.DropOffBoxToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.DropOffBoxToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
                if ((change & Enums.StatusTypeSupportedDevices.PortalTool) != 0) {
                    if ((update.SupportedDevices & Enums.StatusTypeSupportedDevices.PortalTool) == 0)
                        logs.Add(StatusTypeLogBuilder.PortalToolDisabled(info.LogTime, info.EmployeeId, update.Id));
                    else
                        logs.Add(StatusTypeLogBuilder.PortalToolEnabled(info.LogTime, info.EmployeeId, update.Id));
                }
            }

            // Texts are compared only when both sides are non-null. If either side is null,
            // nothing is logged for that text, even when the other side has content.
            if (update.AbbrevText != null && old.AbbrevText != null)
                foreach (var change in CustomTextChangeLogger.LogChanges(update.AbbrevText, old.AbbrevText))
                    logs.Add(StatusTypeLogBuilder.AbbrevTextChanged(info.LogTime, info.EmployeeId, update.Id, change.Language, change.OldText, change.NewText));

            // The name text follows the same rule, but its entries come from CustomTextChanged
            // rather than the abbreviation builder.
            if (update.NameText != null && old.NameText != null)
                foreach (var change in CustomTextChangeLogger.LogChanges(update.NameText, old.NameText))
                    logs.Add(StatusTypeLogBuilder.CustomTextChanged(info.LogTime, info.EmployeeId, update.Id, change.Language, change.OldText, change.NewText));

            // A new list is built on each call, so the caller can append to it or store it without
            // affecting later calls.
            return logs;
        }
    }
}
