/*
 * Compares an updated record with its previous version and turns each difference into WcfEventLog
 * entries, using the log builder for that record type: scheduled reports, service parameters and
 * shifts. Each LogChanges extension takes the updated object, the prior one (null when the record
 * is new) and a LogInfo that carries the log time and the acting employee id. For scheduled
 * reports, LogInfo also supplies the database connection used to look up location and report
 * names. Entries are collected in a list and returned in the order the checks run; none are stored
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    /// <summary>
    /// Have an outer API across all types to give event log changes after an add/update/delete within the DB
    /// Allows for ease of use for the caller
    /// </summary>
    public static class ScheduledReportChangeLogger
    {
        /// <summary>
        /// Get log of changes to update from old
        /// </summary>
        /// <param name="update">What is changed</param>
        /// <param name="old">What it is changed from</param>
        /// <param name="info">Extra logging info</param>
        /// <returns>All event logs associated with the change</returns>
        public static List<WcfEventLog> LogChanges(this WcfScheduledReport update, WcfScheduledReport old, int parentLocationid, LogInfo info)
        {
            // The list starts empty, so an update that changes none of the compared fields returns
            // an empty list.
            List<WcfEventLog> log = new List<WcfEventLog>();
            // A null old means the report is being added. One Added entry carrying a description,
            // run time and format summary is returned, and no field comparisons run.
            if (old == null) // add
            {
                // Both display strings are produced from update through out parameters and are
                // used only for the summary text below.
                ToolControlOperations.DayTimeFormatting.InitScheduledReportTimeDisplay(update, out string timeDisplay, out string formatDisplay);

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append($"{ToolControlSystem.LocalizedText.GUIStrings.RunTime} = {timeDisplay}\n");
                sb.Append($"{ToolControlSystem.LocalizedText.GUIStrings.Format} = {formatDisplay}");

                // The second constructor argument only sets the builder's starting capacity; it
                // does not cut the text. The description line comes first, and the run time and
                // format lines are appended after it.
                System.Text.StringBuilder sbdisplay = new System.Text.StringBuilder($"{ToolControlSystem.LocalizedText.GUIStrings.Description} = {update.Description}\n", 255 - sb.Length);
                sbdisplay.Append(sb);

                log.Add(ScheduledReportLogBuilder.Added(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, sbdisplay.ToString()));
                return log;
            }
            // Delete is checked before any field comparison, so a deleted report produces only
            // this one entry. The description, destinations and id come from old, while the
            // location still comes from update.
            if (update.Delete) // delete
            {
                string display = $"{ToolControlSystem.LocalizedText.GUIStrings.Description} = {old.Description}";
                log.Add(ScheduledReportLogBuilder.Deleted(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, old.DestEmployeeId, old.DestGroupId, old.Id, display));
                return log;
            }
            // From here on each check is independent, so one update can add several entries, in
            // the order the checks appear.
            if (update.AttachmentType != old.AttachmentType)
            {
                log.Add(ScheduledReportLogBuilder.AttachmentTypeChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, old.AttachmentType.ToString(), update.AttachmentType.ToString()));
            }
            // A change to any of these five schedule fields adds a single TimeChanged entry. It
            // passes null for both the old and new values instead of formatted text.
            if (update.DateTimeFormat != old.DateTimeFormat || // want this fall through since not its own log builder
                update.DayOfMonth != old.DayOfMonth ||
                update.DayOfWeek != old.DayOfWeek ||
                update.TimeZoneId != old.TimeZoneId ||
                update.TimeOfDayMinutes != old.TimeOfDayMinutes)
            {
                log.Add(ScheduledReportLogBuilder.TimeChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, null, null));
            }
            // The plain != on strings compares contents, so only a real text change, including to
            // or from null, is logged.
            if (update.Description != old.Description)
            {
                log.Add(ScheduledReportLogBuilder.DescriptionChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, old.Description, update.Description));
            }
            // Locations are looked up by key so that the entry shows display names rather than
            // ids. If the old location is not found, its name is left empty.
            if (update.LocationId != old.LocationId)
            {
                WcfLocationGetter locGetter = new WcfLocationGetter(info.DbConnection);
                WcfLocation oldLoc = locGetter.GetByPrimaryKey(old.LocationId);
                string oldLocName = oldLoc == null ? string.Empty : oldLoc.DisplayName;
                string newLocName = locGetter.GetByPrimaryKey(update.LocationId).DisplayName;
                log.Add(ScheduledReportLogBuilder.LocationIdChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, oldLocName, newLocName));
            }
            // A destination swap, for example employee 5 to employee 9, adds DestRemoved for 5 and
            // then DestAdded for 9. Going from null to 9 adds only DestAdded. Each call passes the
            // employee id and null for the group slot.
            if (update.DestEmployeeId != old.DestEmployeeId)
            {
                if (old.DestEmployeeId != null)
                {
                    log.Add(ScheduledReportLogBuilder.DestRemoved(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, null, old.DestEmployeeId, update.Id, update.Description));
                }
                if (update.DestEmployeeId != null)
                {
                    log.Add(ScheduledReportLogBuilder.DestAdded(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, null, update.DestEmployeeId, update.Id, update.Description));
                }
            }
            // Group destinations follow the same remove-then-add pattern, this time passing the
            // group id and null for the employee slot.
            if (update.DestGroupId != old.DestGroupId)
            {
                if (old.DestGroupId != null)
                {
                    log.Add(ScheduledReportLogBuilder.DestRemoved(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, old.DestGroupId, null, update.Id, update.Description));
                }
                if (update.DestGroupId != null)
                {
                    log.Add(ScheduledReportLogBuilder.DestAdded(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestGroupId, null, update.Id, update.Description));
                }
            }
            // The old and new languages are logged as their ToString text.
            if (update.Language != old.Language)
            {
                log.Add(ScheduledReportLogBuilder.LanguageChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, old.Language.ToString(), update.Language.ToString()));
            }

            // report
            if (update.ReportCustomId != old.ReportCustomId || update.ReportStandardId != old.ReportStandardId)
            {
                // The new report text is resolved by precedence. A custom id wins and is looked up
                // for its name, falling back to EMPTY_SYMBOL if that report no longer exists.
                // Otherwise a standard id is shown as its ToString text, and if neither is set the
                // text is EMPTY_SYMBOL.
                string newReport;
                if (update.ReportCustomId.HasValue)
                {
                    WcfReport report = new WcfReportGetter(info.DbConnection).GetByPrimaryKey(update.ReportCustomId.Value);
                    newReport = report != null ? report.Name : ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL;
                }
                else if (update.ReportStandardId.HasValue)
                {
                    newReport = update.ReportStandardId.Value.ToString();
                }
                else
                {
                    newReport = ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL;
                }

                // The old report text is resolved with the same precedence as the new one, so both
                // sides of the entry are formatted alike.
                string old_report;
                if (old.ReportCustomId.HasValue)
                {
                    WcfReport report = new WcfReportGetter(info.DbConnection).GetByPrimaryKey(old.ReportCustomId.Value);
                    old_report = report != null ? report.Name : ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL;
                }
                else if (old.ReportStandardId.HasValue)
                {
                    old_report = old.ReportStandardId.Value.ToString();
                }
                else
                {
                    old_report = ToolControlOperations.EventLog.EventLog.EMPTY_SYMBOL;
                }

                // Changing either id, or switching between a custom and a standard report, adds
                // one ReportChanged entry holding both texts.
                log.Add(ScheduledReportLogBuilder.ReportChanged(info.LogTime, update.LocationId, parentLocationid, info.EmployeeId, update.DestEmployeeId, update.DestGroupId, update.Id, update.Description, old_report, newReport));
            }

            return log;
        }
    }

    /// <summary>
    /// Compares service parameter sets section by section. A section or nullable value that is null
    /// in update counts as not sent and logs nothing. A missing old section is replaced with a
    /// default-constructed one, so on a first save each sent value that differs from the default is
    /// logged.
    /// </summary>
    public static class ServiceParametersChangeLogger
    {
        /// <summary>
        /// Get log of changes to update from old
        /// </summary>
        /// <param name="update">What is changed</param>
        /// <param name="smtpPassword">New SMTP password, if one was set</param>
        /// <param name="old">What it is changed from</param>
        /// <param name="info">Extra logging info</param>
        /// <returns>All event logs associated with the change</returns>
        public static List<WcfEventLog> LogChanges(this WcfServiceParameters update, string smtpPassword, WcfServiceParameters old, LogInfo info)
        {
            List<WcfEventLog> log = new List<WcfEventLog>();
            // A null old becomes an all-default object. The section defaults assigned below are
            // written into old as well, so the caller's old object is changed when it is passed
            // in.
            if (old == null)
            {
                old = new WcfServiceParameters();
            }

            // A null DeviceServiceParams in update skips the whole device service section.
            if (update.DeviceServiceParams != null)
            {
                if (old.DeviceServiceParams == null)
                {
                    old.DeviceServiceParams = new DeviceServiceLockoutParameters();
                }

                // An access change is logged without the old or new values.
                if (update.DeviceServiceParams.Access != old.DeviceServiceParams.Access)
                {
                    log.Add(ParameterLogBuilder.DeviceServiceAccessChanged(info.LogTime, info.EmployeeId));
                }
                if (update.DeviceServiceParams.AllowedAttempts != old.DeviceServiceParams.AllowedAttempts)
                {
                    log.Add(ParameterLogBuilder.DeviceServiceLockoutAttemptsChanged(info.LogTime, info.EmployeeId, old.DeviceServiceParams.AllowedAttempts.ToString(), update.DeviceServiceParams.AllowedAttempts.ToString()));
                }
                // The new Enabled value chooses between the enabled and disabled builders.
                if (update.DeviceServiceParams.Enabled != old.DeviceServiceParams.Enabled)
                {
                    if (update.DeviceServiceParams.Enabled)
                    {
                        log.Add(ParameterLogBuilder.DeviceServiceLockoutEnabled(info.LogTime, info.EmployeeId));
                    }
                    else
                    {
                        log.Add(ParameterLogBuilder.DeviceServiceLockoutDisabled(info.LogTime, info.EmployeeId));
                    }
                }
                if (update.DeviceServiceParams.LockoutDuration != old.DeviceServiceParams.LockoutDuration)
                {
                    log.Add(ParameterLogBuilder.LockoutDurationChanged(info.LogTime, info.EmployeeId, old.DeviceServiceParams.LockoutDuration.ToString(), update.DeviceServiceParams.LockoutDuration.ToString()));
                }
            }

            if (update.SmtpParams != null)
            {
                if (old.SmtpParams == null)
                {
                    old.SmtpParams = new SmtpParameters();
                }

                if (update.SmtpParams.FromAddress != old.SmtpParams.FromAddress)
                {
                    log.Add(ParameterLogBuilder.SMTPFromAddressChanged(info.LogTime, info.EmployeeId, old.SmtpParams.FromAddress, update.SmtpParams.FromAddress));
                }
                if (update.SmtpParams.FromName != old.SmtpParams.FromName)
                {
                    log.Add(ParameterLogBuilder.SMTPFromNameChanged(info.LogTime, info.EmployeeId, old.SmtpParams.FromName, update.SmtpParams.FromName));
                }
                // Host name and port are checked together. A change to either adds one entry
                // holding both the old pair and the new pair.
                if (update.SmtpParams.HostName != old.SmtpParams.HostName || update.SmtpParams.HostPort != old.SmtpParams.HostPort)
                {
                    log.Add(ParameterLogBuilder.SMTPHostChanged(info.LogTime, info.EmployeeId, old.SmtpParams.HostName, old.SmtpParams.HostPort, update.SmtpParams.HostName, update.SmtpParams.HostPort));
                }
                // The password is never compared with old. Any non-blank smtpPassword argument
                // logs a change, and the password itself is not passed to the builder.
                if (!string.IsNullOrWhiteSpace(smtpPassword))
                {
                    log.Add(ParameterLogBuilder.SMTPPasswordChanged(info.LogTime, info.EmployeeId));
                }
                if (update.SmtpParams.UserName != old.SmtpParams.UserName)
                {
                    log.Add(ParameterLogBuilder.SMTPUsernameChanged(info.LogTime, info.EmployeeId, old.SmtpParams.UserName, update.SmtpParams.UserName));
                }
                if (update.SmtpParams.UseSsl != old.SmtpParams.UseSsl)
                {
                    // Only the old UseSsl value is passed; since it is a change of a bool, the new
                    // value is its opposite.
                    log.Add(ParameterLogBuilder.SMTPUseSslChanged(info.LogTime, info.EmployeeId, old.SmtpParams.UseSsl));
                }
            }

            // A null AuthenticationParams in update skips the mode and domain checks.
            if (update.AuthenticationParams != null)
            {
                // A default authentication block stands in for a missing old one so the
                // comparisons below can read it.
                if (old.AuthenticationParams == null)
                {
                    old.AuthenticationParams = new AuthenticationParameters();
                }

                if (update.AuthenticationParams.Mode != old.AuthenticationParams.Mode)
                {
                    log.Add(ParameterLogBuilder.AuthenticationModeChanged(info.LogTime, info.EmployeeId, old.AuthenticationParams.Mode.ToString(), update.AuthenticationParams.Mode.ToString()));
                }
                // Domains are diffed as sets with Except. For example, old {A,B} and new {B,C} add
                // Deleted for A and then Added for C. Except drops duplicates and uses the default
                // case-sensitive string comparer. When the old list is null, every new entry is
                // logged as added, duplicates included.
                if (update.AuthenticationParams.UserDomains != null)
                {
                    if (old.AuthenticationParams.UserDomains != null)
                    {
                        IEnumerable<string> deletedUserDomains = old.AuthenticationParams.UserDomains.Except(update.AuthenticationParams.UserDomains);
                        foreach (string deletedDomain in deletedUserDomains)
                        {
                            log.Add(UserDomainLogBuilder.Deleted(info.LogTime, info.EmployeeId, deletedDomain));
                        }
                        IEnumerable<string> addedUserDomains = update.AuthenticationParams.UserDomains.Except(old.AuthenticationParams.UserDomains);
                        foreach (string addedDomain in addedUserDomains)
                        {
                            log.Add(UserDomainLogBuilder.Added(info.LogTime, info.EmployeeId, addedDomain));
                        }
                    }
                    else
                    {
                        foreach (string addedDomain in update.AuthenticationParams.UserDomains)
                        {
                            log.Add(UserDomainLogBuilder.Added(info.LogTime, info.EmployeeId, addedDomain));
                        }
                    }
                }
            }

            // A null banner means it was not sent, and an empty string means it is turned off. A
            // new empty banner logs Disabled with the old text. An empty or missing old banner
            // logs Enabled with the new text. Otherwise Changed is logged with only the new text.
            if (update.DeviceBanner != null && update.DeviceBanner != old.DeviceBanner)
            {
                if (string.IsNullOrEmpty(update.DeviceBanner))
                {
                    log.Add(ParameterLogBuilder.DeviceBannerDisabled(info.LogTime, info.EmployeeId, old.DeviceBanner));
                }
                else if (string.IsNullOrEmpty(old.DeviceBanner))
                {
                    log.Add(ParameterLogBuilder.DeviceBannerEnabled(info.LogTime, info.EmployeeId, update.DeviceBanner));
                }
                else
                {
                    log.Add(ParameterLogBuilder.DeviceBannerChanged(info.LogTime, info.EmployeeId, update.DeviceBanner));
                }
            }

            // A null update value means it was not sent. A null old value is shown as the type's
            // default through GetValueOrDefault, so going from null to 30 logs 0 to 30.
            if (update.DeviceBatteryControlShutdownDelaySeconds != null && update.DeviceBatteryControlShutdownDelaySeconds != old.DeviceBatteryControlShutdownDelaySeconds)
            {
                log.Add(ParameterLogBuilder.DeviceBatteryControlShutdownDelaySecondsChanged(info.LogTime, info.EmployeeId,
                    old.DeviceBatteryControlShutdownDelaySeconds.GetValueOrDefault(), update.DeviceBatteryControlShutdownDelaySeconds.Value));
            }

            // Same pattern as the shutdown delay. A missing old length is shown as the default of
            // its type, turned into text.
            if (update.IssuedToolsPastDueTimeLength != null && update.IssuedToolsPastDueTimeLength != old.IssuedToolsPastDueTimeLength)
            {
                log.Add(ParameterLogBuilder.IssuedToolsPastDueTimeLengthChanged(info.LogTime, info.EmployeeId,
                    old.IssuedToolsPastDueTimeLength.GetValueOrDefault().ToString(), update.IssuedToolsPastDueTimeLength.Value.ToString()));
            }

            // A non-null value that differs from old logs Enabled when it is true and Disabled
            // otherwise.
            if (update.MaintenanceDateLockout != null && update.MaintenanceDateLockout != old.MaintenanceDateLockout)
            {
                if (update.MaintenanceDateLockout == true)
                {
                    log.Add(ParameterLogBuilder.MaintenanceDateLockoutEnabled(info.LogTime, info.EmployeeId));
                }
                else
                {
                    log.Add(ParameterLogBuilder.MaintenanceDateLockoutDisabled(info.LogTime, info.EmployeeId));
                }
            }

            if (update.TrackingBagsAutoCreate != null && update.TrackingBagsAutoCreate != old.TrackingBagsAutoCreate)
            {
                // The cast cannot fail because the condition already excluded null. Only the new
                // value is passed.
                log.Add(ParameterLogBuilder.TrackingBagAutoCreateChanged(info.LogTime, info.EmployeeId, (bool)update.TrackingBagsAutoCreate));
            }

            // Null means not sent. An empty string is still compared and logged as a change.
            if (update.UserDefinedFieldTitleTool01 != null && update.UserDefinedFieldTitleTool01 != old.UserDefinedFieldTitleTool01)
            {
                log.Add(ParameterLogBuilder.UserDefinedFieldTitle01Changed(info.LogTime, info.EmployeeId, old.UserDefinedFieldTitleTool01, update.UserDefinedFieldTitleTool01));
            }

            if (update.UserDefinedFieldTitleTool02 != null && update.UserDefinedFieldTitleTool02 != old.UserDefinedFieldTitleTool02)
            {
                log.Add(ParameterLogBuilder.UserDefinedFieldTitle02Changed(info.LogTime, info.EmployeeId, old.UserDefinedFieldTitleTool02, update.UserDefinedFieldTitleTool02));
            }

            if (update.ToolDisplayFormattingPrimary != null && update.ToolDisplayFormattingPrimary != old.ToolDisplayFormattingPrimary)
            {
                log.Add(ParameterLogBuilder.ToolDisplayFormattingPrimaryChanged(info.LogTime, info.EmployeeId, old.ToolDisplayFormattingPrimary, update.ToolDisplayFormattingPrimary));
            }

            if (update.ToolDisplayFormattingDetails != null && update.ToolDisplayFormattingDetails != old.ToolDisplayFormattingDetails)
            {
                log.Add(ParameterLogBuilder.ToolDisplayFormattingDetailsChanged(info.LogTime, info.EmployeeId, old.ToolDisplayFormattingDetails, update.ToolDisplayFormattingDetails));
            }

            // Badge formats are compared by Active and ConfigFileTimeStamp. Replacing an active
            // configuration with one that has a new timestamp adds Cleared with the old timestamp
            // and then Set with the new one. Turning it off adds only Cleared, and turning it on
            // from a missing or inactive old format adds only Set.
            if (update.BadgeScannerFormat != null)
            {
                if (old.BadgeScannerFormat?.Active == true && (update.BadgeScannerFormat.Active == false || update.BadgeScannerFormat.ConfigFileTimeStamp != old.BadgeScannerFormat.ConfigFileTimeStamp))
                {
                    log.Add(ParameterLogBuilder.BadgeFormattingCleared(info.LogTime, info.EmployeeId, old.BadgeScannerFormat.ConfigFileTimeStamp));
                }
                if (update.BadgeScannerFormat.Active == true && (old.BadgeScannerFormat == null || old.BadgeScannerFormat.Active == false || update.BadgeScannerFormat.ConfigFileTimeStamp != old.BadgeScannerFormat.ConfigFileTimeStamp))
                {
                    log.Add(ParameterLogBuilder.BadgeFormattingSet(info.LogTime, info.EmployeeId, update.BadgeScannerFormat.ConfigFileTimeStamp));
                }
            }

            // Entries follow the section order of this method, not the order in which fields were
            // edited.
            return log;
        }
    }

    /// <summary>
    /// Logs shift creation, deletion and changes to its day code or times.
    /// </summary>
    public static class ShiftChangeLogger
    {
        /// <summary>
        /// Get log of changes to update from old
        /// </summary>
        /// <param name="update">What is changed</param>
        /// <param name="old">What it is changed from</param>
        /// <param name="info">Extra logging info</param>
        /// <returns>All event logs associated with the change</returns>
        public static List<WcfEventLog> LogChanges(this WcfShift update, WcfShift old, LogInfo info)
        {
            List<WcfEventLog> log = new List<WcfEventLog>();

            // An added shift logs Added. Then old is replaced with an empty shift that has the
            // same id, so the time check below also runs: a new shift whose day code or times
            // differ from the defaults additionally gets a TimeChanged entry. Because the delete
            // test is an else-if, Delete is ignored for a shift being added.
            if (old == null) // add
            {
                log.Add(ShiftLogBuilder.Added(info.LogTime, info.EmployeeId, update));
                old = new WcfShift() { Id = update.Id };
            }
            else if (update.Delete) // delete
            {
                // A deleted shift returns only the Deleted entry and skips the time comparison.
                log.Add(ShiftLogBuilder.Deleted(info.LogTime, info.EmployeeId, update));
                return log;
            }

            // A change to the day code, start time or end time adds one TimeChanged entry. It
            // carries update plus the three old values, so the entry can show both old and new.
            if (update.DayCode != old.DayCode || update.StartTime != old.StartTime || update.EndTime != old.EndTime)
            {
                log.Add(ShiftLogBuilder.TimeChanged(info.LogTime, info.EmployeeId, update, old.DayCode, old.StartTime, old.EndTime));
            }

            return log;
        }
    }
}
