/*
 * Checks a WcfScheduledReport for consistent report, description, destination and schedule fields,
 * and returns each problem as a ValidationError. An empty list means the item is valid. The rules
 * are plain field checks that do not read the database, and all failures are collected rather than
 * stopping at the first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfScheduledReportValidator
    {
        public static List<ValidationError> Validate(this WcfScheduledReport item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            var validationErrors = new List<ValidationError>();

            // The error reports the standard report Id's value so the caller can see which of the
            // two fields conflicts.
            if (null != item.ReportStandardId && null != item.ReportCustomId)
            {
                // A value is required for Standard or Custom, but not both
                validationErrors.Add(new ValidationError(item.Id,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.GeneralMember,
                    item.ReportStandardId.ToString(),
                    "ReportStandardId"));
            }

            if (string.IsNullOrEmpty(item.Description))
            {
                // Description is null or empty
                validationErrors.Add(new ValidationError(item.Id,
                    ValidationErrorTypes.FieldCannotBeBlank,
                    FieldTypes.Description,
                    item.Description));
            }

            // Together with the next check, this requires exactly one destination: an employee
            // with no group, or a group with no employee.
            if (null == item.DestEmployeeId && null == item.DestGroupId)
            {
                // A destination employee or group is required
                validationErrors.Add(new ValidationError(item.Id,
                    ValidationErrorTypes.FieldCannotBeBlank,
                    FieldTypes.Destination,
                    string.Empty));
            }

            if (null != item.DestEmployeeId && null != item.DestGroupId)
            {
                // A destination employee or group is allowed, but not both
                validationErrors.Add(new ValidationError(item.Id,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.Destination,
                    item.DestEmployeeId.ToString()));
            }

            // A null DayOfWeek skips the check; otherwise only 1 through 255 is accepted, so both
            // 0 and 256 are rejected.
            if (null != item.DayOfWeek && ((0 >= item.DayOfWeek) || (256 <= item.DayOfWeek)))
            {
                // DayOfWeek must be valid
                validationErrors.Add(new ValidationError(item.Id,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.DayOfWeek,
                    item.DayOfWeek.ToString()));
            }

            // DayOfMonth accepts 1 through 31 and also the single value -1, so 0 or 32 is
            // rejected; null skips the check.
            if (null != item.DayOfMonth && ((1 > item.DayOfMonth && -1 != item.DayOfMonth) || 31 < item.DayOfMonth))
            {
                // DayOfMonth must be valid
                validationErrors.Add(new ValidationError(item.Id,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.DayOfMonth,
                    item.DayOfMonth.ToString()));
            }

            // Minutes count from midnight, so 0 is 0:00 and 1439 is 23:59; 1440 would roll into
            // the next day and is rejected.
            if (0 > item.TimeOfDayMinutes || 1440 <= item.TimeOfDayMinutes)
            {
                validationErrors.Add(new ValidationError(item.Id,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.Time,
                    item.TimeOfDayMinutes.ToString()));     // must be between 0:00 - 23:59
            }

            return validationErrors;
        }
    }
}
