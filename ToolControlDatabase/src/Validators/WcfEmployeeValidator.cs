/*
 * Validates an employee record and normalizes it along the way, querying the database for
 * uniqueness and the home location. One EmployeeDb instance serves the customer id, user name and
 * badge lookups. The private ValidateBadge and ValidateUserName helpers apply shared rules: null
 * means there is nothing to check, and the first failing rule is reported. Public overloads wrap
 * them for callers that hold only a connection. Blank optional values are turned into null before
 * they are stored, and the phone number is stripped of separators.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Mail;
using System.Text.RegularExpressions;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfEmployeeValidator
    {
        /// <summary>
        /// A user name of 56 characters fails in ValidateUserName, and this limit is passed as text
        /// in the error.
        /// </summary>
        public const int EMPLOYEE_USERNAME_MAX_LENGTH = 55; // Keep in sync with sql schema
        /// <summary>
        /// This limit applies to both the permanent and the temporary badge, because both go
        /// through ValidateBadge.
        /// </summary>
        public const int MAX_BADGE_LENGTH = 50; // Keep in sync with sql schema

        /// <summary>
        /// Validates all of the item's fields.
        /// </summary>
        /// <returns>A list of validation errors that should be reported to the sender, one for each field in error.</returns>
        public static List<ValidationError> Validate(this WcfEmployee item, DbConnection dbConnection, bool isServiceDb)
        {
            //first, some SQL-agnostic normalization
            item.CleanUpStringProperties(); //Strip any whitespace off string properties and replace nulls with string.empty

            // Errors are collected rather than returned early, so one call reports every field in
            // error.
            var errors = new List<ValidationError>();
            var employeeDB = new EmployeeDb(dbConnection, isServiceDb);

            // The blank check below runs on the display name left by DisplayNameRefresh.
            item.DisplayNameRefresh();
            if (string.IsNullOrWhiteSpace(item.DisplayName))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, item.DisplayName));
            }

            // A null customer id is left alone. A blank one becomes null, and any other value must
            // not belong to a different employee.
            if (item.CustomerId != null)
            {
                if (string.IsNullOrWhiteSpace(item.CustomerId))
                {
                    item.CustomerId = null; // mixing nulls and string.Empty in dB could lead to dB uniqueness constraint errors
                }
                else
                {
                    // -1 means no employee has this customer id. A match on this employee's own id
                    // is allowed, so saving an unchanged record passes.
                    var custIdIdInDb = employeeDB.GetIdForCustomerId(item.CustomerId);
                    if (custIdIdInDb != -1 && custIdIdInDb != item.Id)
                    {
                        errors.Add(new ValidationError(item.Id, FieldTypes.CustomerId, custIdIdInDb, item.CustomerId));
                    }
                }
            }

            // A null user name passes untouched. Only blank, overlong or duplicate values fail.
            if (!ValidateUserName(item.UserName, item.Id, employeeDB, out var newErrorUN))
            {
                errors.Add(newErrorUN);
            }

            if (!ValidateBadge(item.Badge, item.Id, employeeDB, out var newError))
            {
                errors.Add(newError);
            }
            // The temporary badge must be non-blank and must differ from the permanent badge. It
            // then goes through the same blank, length and uniqueness rules.
            if (item.TemporaryBadge != null)
            {
                if (string.IsNullOrWhiteSpace(item.TemporaryBadge.Badge))
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.TemporaryBadge, item.TemporaryBadge.Badge));
                }
                else
                {
                    if (item.TemporaryBadge.Badge != null)
                    {
                        // The badge is trimmed before it is compared with the permanent badge and
                        // before the database lookup.
                        item.TemporaryBadge.Badge = item.TemporaryBadge.Badge.Trim();
                        if (item.TemporaryBadge.Badge == item.Badge)
                        {
                            errors.Add(new ValidationError(item.Id, ValidationErrorTypes.NotUnique, FieldTypes.TemporaryBadge, item.TemporaryBadge.Badge));
                        }
                    }
                    if (!ValidateBadge(item.TemporaryBadge.Badge, item.Id, employeeDB, out var newErrorTmpBadge))
                    {
                        errors.Add(newErrorTmpBadge);
                    }
                }
            }

            if (!string.IsNullOrEmpty(item.CellPhone))
            {
                // Only spaces, hyphens and parentheses are removed. Example: "(555) 123-4567"
                // becomes "5551234567" and matches ten digits, while a leading "+1" keeps the '+'
                // and fails.
                item.CellPhone = item.CellPhone.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
                if (string.IsNullOrWhiteSpace(item.CellPhone))
                {
                    // A value made only of separators, such as "--", ends up null here, and the
                    // carrier check further down then applies.
                    item.CellPhone = null; // mixing nulls and string.Empty in dB could lead to dB uniqueness constraint errors
                }
                else
                {
                    Regex regexCP = new Regex("^([0-9]{10})$");
                    Match matchCP = regexCP.Match(item.CellPhone);
                    if (!matchCP.Success)
                    {
                        errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.CellPhone, item.CellPhone));
                    }
                    // A valid-looking phone number still needs a carrier, and 0 counts as none.
                    if (item.Carrier == null || item.Carrier == 0)
                    {
                        errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Carrier, item.Carrier.ToString()));
                    }
                }
            }

            // This is the converse rule: a carrier set without a phone number is an error.
            if (item.Carrier != null && item.Carrier != 0 && string.IsNullOrEmpty(item.CellPhone))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.CellPhone, item.CellPhone));
            }

            // An empty email is allowed. Anything else must survive IsValidEmail.
            if (!string.IsNullOrEmpty(item.Email) && !IsValidEmail(item.Email))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.Email, item.Email));
            }

            var locGetter = new WcfLocationGetter(dbConnection);
            // The home location must exist, be active, and be of a type allowed as a home
            // location. When it is missing, the error carries a null display name.
            var loc = locGetter.GetByPrimaryKey(item.HomeLocationId);
            if (loc == null || loc.Deactivated || !loc.LocationType.IsValidGeneralHomeLocation())
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.HomeLocation, loc?.DisplayName));
            }

            return errors;
        }

        /// <summary>
        /// The address is parsed with System.Net.Mail.MailAddress, and the parsed address must
        /// equal the input exactly. A form with a display name and the address in angle brackets
        /// parses, but its Address differs from the input, so it is rejected. Any parse exception
        /// also yields false.
        /// </summary>
        private static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The public overloads build their own EmployeeDb from the connection and the isServiceDb
        /// flag, for callers outside Validate.
        /// </summary>
        public static bool ValidateBadge(string badge, int employeeId, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
            => ValidateBadge(badge, employeeId, new EmployeeDb(dbConnection, isServiceDb), out error);
        public static bool ValidateUserName(string userName, int employeeId, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
            => ValidateUserName(userName, employeeId, new EmployeeDb(dbConnection, isServiceDb), out error);

        /// <summary>
        /// The rules are checked in order: blank, then length, then uniqueness. The first failure
        /// sets error and returns false, so an overlong badge never reaches the database. On
        /// success error stays null.
        /// </summary>
        private static bool ValidateBadge(string badge, int employeeId, EmployeeDb employeeDb, out ValidationError error)
        {
            error = null;
            if (badge != null)
            {
                if (string.IsNullOrWhiteSpace(badge))
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Badge, badge);
                    return false;
                }

                if (badge.Length > MAX_BADGE_LENGTH)
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.ExceedsMaxLength, FieldTypes.Badge, badge, MAX_BADGE_LENGTH.ToString());
                    return false;
                }

                // A badge held by this same employee is allowed, so an unchanged badge passes.
                var someBodyHasThisBadge = employeeDb.GetByBadge(badge);
                if (someBodyHasThisBadge != null && someBodyHasThisBadge.Id != employeeId)
                {
                    error = new ValidationError(employeeId, FieldTypes.Badge, someBodyHasThisBadge.Id, badge);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This follows the same order and the same null-means-skip rule as ValidateBadge.
        /// Uniqueness uses the -1 convention from GetIdForUserName, where -1 means the name is
        /// unused.
        /// </summary>
        private static bool ValidateUserName(string userName, int employeeId, EmployeeDb employeeDb, out ValidationError error)
        {
            error = null;
            if (userName != null)
            {
                if (string.IsNullOrWhiteSpace(userName))
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.UserName, userName);
                    return false;
                }

                if (userName.Length > EMPLOYEE_USERNAME_MAX_LENGTH)
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.ExceedsMaxLength, FieldTypes.UserName, userName, EMPLOYEE_USERNAME_MAX_LENGTH.ToString());
                    return false;
                }

                int idInDB = employeeDb.GetIdForUserName(userName);

                if (idInDB != -1 && idInDB != employeeId)
                {
                    error = new ValidationError(employeeId, FieldTypes.UserName, idInDB, userName);
                    return false;
                }
            }
            return true;
        }
    }

}
