using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating <see cref="WcfAuditTypeUpdate"/> objects.
    /// </summary>
    public static class WcfAuditTypeUpdateValidator
    {
        /// <summary>
        /// Validates the specified Audit Type update.
        /// </summary>
        /// <param name="auditTypeUpdate"><see cref="WcfAuditTypeUpdate"/> for validation.</param>
        /// <returns> Validation errors for validation. </returns>
        public static List<ValidationError> Validate(this WcfAuditTypeUpdate auditTypeUpdate, DbConnection dbConnection, bool isServiceDb)
        {
            // Strings are cleaned before the nested audit type is validated, and that validation
            // cleans the audit type again.
            auditTypeUpdate.CleanUpStringProperties();
            var errors = new List<ValidationError>();
            if (auditTypeUpdate.AuditType == null)
            {
                // Id -1 is used because there is no audit type to take an id from.
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, String.Empty, "AuditType"));
            }
            else
            {
                errors.AddRange(WcfAuditTypeValidator.Validate(auditTypeUpdate.AuditType, dbConnection, isServiceDb));
            }

            return errors;
        }
    }
}
