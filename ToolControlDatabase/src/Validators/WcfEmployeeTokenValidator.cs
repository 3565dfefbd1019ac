/*
 * Checks an employee API token before it is stored, using only the token and the list of tokens
 * that already exist. A deleted token passes with no errors. A token for an employee with no
 * existing token is refused outright once the licensed number of API users is reached. Otherwise
 * the validity window and the three timestamps are checked. Every error is keyed by the employee
 * id.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfEmployeeTokenValidator
    {
        /// <summary>
        /// Validates all of the items fields aside from SQL.
        /// AKA Validation that can/should happen without hitting the database.
        /// </summary>
        public static List<ValidationError> Validate(this WcfEmployeeToken empToken, List<WcfEmployeeToken> existingTokens)
        {
            // Errors build up here, except on the license path, which returns at once with only
            // its own error.
            var errors = new List<ValidationError>();

            // A deleted token skips every check, including the license limit.
            if (empToken.IsDeleted)
                return errors;

            // the phrase "empToken.EmployeeId" will be a rare occurence of two different PKs mixing
            if (!existingTokens.Any(t => t.EmployeeId == empToken.EmployeeId) &&
                LicensingHelper.GetCurrent(false).NumberOfApiUsers <= existingTokens.Count)
            {
                // Example: the license allows 5 API users and 5 tokens exist, so a token for a
                // sixth employee fails (5 <= 5). A token for an employee already in the list skips
                // this limit, so existing tokens can still be edited at the cap.
                errors.Add(new ValidationError(empToken.EmployeeId, ValidationErrorTypes.ItemLimitExceeded,
                    FieldTypes.GeneralMember, empToken.EmployeeId.ToString()));
                return errors;
            }

            // An expiry earlier than the start date is reported on the Expires field. Equal values
            // pass.
            if (empToken.Expires < empToken.NotBefore)
                errors.Add(new ValidationError(empToken.EmployeeId, ValidationErrorTypes.Invalid,
                    FieldTypes.Expires, empToken.Expires.ToString(), GUIStrings.ValidTo + " < " + GUIStrings.ValidFrom));

            // Each of the three timestamps goes through ValidationHelper.CheckForNegative, and
            // whatever it returns is appended, so one token can collect several errors here.
            errors.AddRange(ValidationHelper.CheckForNegative(empToken.IssuedAt, empToken.EmployeeId, FieldTypes.IssuedAt, GUIStrings.IssuedAt));
            errors.AddRange(ValidationHelper.CheckForNegative(empToken.NotBefore, empToken.EmployeeId, FieldTypes.NotBefore, GUIStrings.ValidFrom));
            errors.AddRange(ValidationHelper.CheckForNegative(empToken.Expires, empToken.EmployeeId, FieldTypes.Expires, GUIStrings.ValidTo));
            return errors;
        }
    }
}
