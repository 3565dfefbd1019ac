/*
 * Compares an updated verification with its previous state and returns one event log entry for
 * each field that differs, each stamped with the time and employee from the log info. A null
 * previous state counts as a newly added verification: an added entry is logged, and the
 * comparison then runs against a blank object, so any field that differs from its default also
 * yields a change entry. Custom text differences come from CustomTextChangeLogger and are
 * re-wrapped as one entry per language.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlOperations.EventLog.DbChange;

namespace ToolControlDatabase.ChangeLogging
{
    public static class VerificationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfVerification update, WcfVerification old, LogInfo info)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();

            if (old == null)
            {
                logs.Add(VerificationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
                // The empty custom text keeps the custom text comparison below active for a new
                // verification.
                old = new WcfVerification
                {
                    Id = update.Id,
                    CustomText = new WcfCustomText()
                };
            }

            if (update.Description != old.Description)
            {
                logs.Add(VerificationLogBuilder.DescriptionChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.Description, update.Description));
            }

            if(update.Name != old.Name)
            {
                logs.Add(VerificationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, old.Name, update.Name));
            }

            if (update.SoundUpdated != old.SoundUpdated)
            {
                logs.Add(VerificationLogBuilder.SoundUpdatedChanged(info.LogTime, info.EmployeeId, update.Id, update.Name));
            }

            if (update.ImageUpdated != old.ImageUpdated)
            {
                logs.Add(VerificationLogBuilder.ImageUpdatedChanged(info.LogTime, info.EmployeeId, update.Id, update.Name));
            }

            // This step is skipped when either side has no custom text; each per-language
            // difference becomes one entry carrying the new text.
            if (update.CustomText != null && old.CustomText != null)
            {
                var customTextChangeLog = CustomTextChangeLogger.LogChanges(update.CustomText, old.CustomText);
                foreach (var log in customTextChangeLog)
                {
                    logs.Add(VerificationLogBuilder.CustomTextChanged(info.LogTime, info.EmployeeId, update.Id, update.Name, log.Language, log.NewText));
                }
            }

            if (update.DualUserVerify != old.DualUserVerify)
            {
                logs.Add(VerificationLogBuilder.DualUserVerifyChanged(info.LogTime, info.EmployeeId, update.Id, update.DualUserVerify, update.Name));
            }

            return logs;
        }
    }
}
