/*
 * Validates an audit type before it is stored. The name must be non-blank and not taken by a
 * different audit type in the database, the custom text must exist and pass its own validation,
 * and a tool type other than None needs a confirmation type. Strings are cleaned first, and every
 * check runs, so all errors are returned together.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating <see cref="WcfAuditType"/> objects.
    /// </summary>
    public static class WcfAuditTypeValidator
    {
        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="item"><see cref="WcfAuditType"/> for validation.</param>
        /// <param name="isServiceDb">Is a service database.</param>
        /// <param name="dbConnection">Database connection.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfAuditType item, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();
            item.CleanUpStringProperties();

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, item.Name));
            }
            else
            {
                // The database lookup runs only for non-blank names.
                WcfAuditType existingWithName = new WcfAuditTypeGetter(dbConnection).GetByName(item.Name);

                // A match with the same Id is the item itself being updated, which is allowed. For
                // example, item 4 named X conflicts only if some other id, say 9, already holds X,
                // and 9 is then carried in the error.
                if (existingWithName != null && existingWithName.Id != item.Id)
                {
                    errors.Add(new ValidationError(item.Id, FieldTypes.GeneralMember, existingWithName.Id, item.Name));
                }
            }

            if (item.CustomText == null)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, string.Empty));
            }
            else
            {
                errors.AddRange(item.CustomText.Validate(FieldTypes.Name, item.Id));
            }

            if (item.ToolType != AuditToolTypes.None && item.ConfirmationType == AuditConfirmationTypes.None)
            {
                errors.Add(new ValidationError(
                    item.Id,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.GeneralMember,
                    string.Empty,
                    "Must specify confirmation type with non-none tool type"));
            }

            return errors;
        }
    }
}
