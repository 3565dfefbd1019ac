/*
 * Validates a WcfVerification: name and description must not be blank, the name must not belong to
 * another verification, and the custom text must be present and pass the shared checks with a 255
 * character limit. Errors are collected and returned together.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfVerificationValidator
    {
        public static List<ValidationError> Validate(this WcfVerification item, DbConnection dbConnection, bool isServiceDb)
        {
            var validationErrors = new List<ValidationError>();
            item.CleanUpStringProperties();

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, item.Name, null));
            }
            else
            {
                // The name lookup only runs for non-blank names; a match with the same Id is the
                // item itself and is allowed.
                var verif = new WcfVerificationGetter(dbConnection).GetByName(item.Name);
                if (verif != null && verif.Id != item.Id)
                {
                    validationErrors.Add(new ValidationError(item.Id, FieldTypes.Name, verif.Id, item.Name, null));
                }
            }

            if (string.IsNullOrWhiteSpace(item.Description))
            {
                validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Description, item.Description, null));
            }

            // Validate CustomText -- null is not allowed for custom text in general
            if (item.CustomText == null)
            {
                validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, "", nameof(WcfVerification.CustomText)));
            }
            else
            {
                // Custom text errors are reported against the Name field type, as in the unit
                // validator.
                validationErrors.AddRange(WcfCustomTextValidator.Validate(item.CustomText, FieldTypes.Name, item.Id, 255));
            }

            return validationErrors;
        }
    }
}
