/*
 * Checks a WcfReport before it is saved and returns every problem found as a list of
 * ValidationError, empty when the report passes. Required fields and the report type are checked
 * first. The name is then compared against stored reports through WcfReportGetter and, outside the
 * service database, against the display names of the standard report types. Checks run in sequence
 * without stopping at a failure, so one call can return several errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfReportUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfReport update, DbConnection dbConnection, bool isServiceDb)
        {
            update.CleanUpStringProperties();
            var errList = new List<ValidationError>();

            // The error uses Id -1 because there is no report to take an Id from, and it names the
            // whole object rather than a field.
            if (null == update)
            {
                errList.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, string.Empty, "WcfReport"));
                return errList; // can't do anything else
            }

            update.Name = update.Name.Trim();
            update.Description = update.Description.Trim();

            if (string.IsNullOrEmpty(update.Name))
            {
                // Name is null or empty
                errList.Add(new ValidationError(update.Id,
                    ValidationErrorTypes.FieldCannotBeBlank,
                    FieldTypes.Name,
                    update.Name));
            }

            if (string.IsNullOrEmpty(update.Description))
            {
                // Description is null or empty
                errList.Add(new ValidationError(update.Id,
                    ValidationErrorTypes.FieldCannotBeBlank,
                    FieldTypes.Description,
                    update.Description));
            }

            if (!Enum.IsDefined(typeof(ReportTypes), update.ReportType))
            {
                // Standard report type not defined
                errList.Add(new ValidationError(update.Id,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.GeneralMember,
                    update.ReportType.ToString(),
                    "ReportType"));
            }

            // Data may be empty only when the update is a deletion; for example, Delete true with
            // Data null passes.
            if (string.IsNullOrEmpty(update.Data) && (update.Delete == false))
            {
                errList.Add(new ValidationError(update.Id,
                   ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember,
                   string.Empty,
                   "Data"));
            }
            // Check for non-unique name when updating existing item
            var getter = new WcfReportGetter(dbConnection, null, null);
            // The lookup is keyed by both name and owner, and its single result feeds both
            // uniqueness checks below.
            WcfReport existingByName = getter.GetByNameForOwnerId(update.Name, update.Owner);

            // Check for non-unique name when updating existing item
            if (null == update.Owner && null != existingByName && existingByName.Id != update.Id)
            {
                errList.Add(new ValidationError(update.Id, FieldTypes.Name, existingByName.Id, update.Name));
            }

            // Check for non-unique name when adding new item
            if ((null != update.Owner) && (null != existingByName) && update.Id == -1 && (existingByName.Owner == update.Owner))
            {
                errList.Add(new ValidationError(update.Id, FieldTypes.Name, existingByName.Id, update.Name));
            }

            // Check for non-unique name when updating an existing Standard Report
            if (!isServiceDb)
            {
                TypeConverter reportTypeConverter = TypeDescriptor.GetConverter(typeof(ReportTypes));
                // Each ReportTypes value is converted to its display string in the current UI
                // culture and compared without regard to case, so a name that equals a standard
                // report's name in different letter case is still rejected. The error carries -1
                // as the conflicting Id.
                foreach (ReportTypes reportType in Enum.GetValues(typeof(ReportTypes)))
                {
                    if (reportTypeConverter.ConvertToString(null, CultureInfo.CurrentUICulture, (object)reportType).Equals(update.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        errList.Add(new ValidationError(update.Id, FieldTypes.Name, -1, update.Name));
                    }
                }
            }

            return errList;
        }
    }
}
