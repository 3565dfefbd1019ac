/*
 * Validates a verification update: it cleans the update's strings, reports a blank-field error
 * when the verification is missing, and otherwise returns the verification's own errors.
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
    /// <summary>
    /// Wraps a verification update; a missing verification is reported with id -1 because there is
    /// no record id to use.
    /// </summary>
    public static class WcfVerificationUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfVerificationUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            update.CleanUpStringProperties();

            var validationErrors = new List<ValidationError>();

            if (update.Verification == null)
            {
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, "", nameof(WcfVerificationUpdate.Verification)));
            }
            else
            {
                // The verification's Validate cleans its own strings and checks the name,
                // description and custom text, and all of its errors are merged here.
                validationErrors.AddRange(update.Verification.Validate(dbConnection, isServiceDb));
            }

            return validationErrors;
        }
    }
}
