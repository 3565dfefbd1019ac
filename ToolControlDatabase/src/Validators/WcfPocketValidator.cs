/*
 * Checks pocket tolerances against fixed inclusive bounds. Validate wraps ValidateTolerance for
 * one pocket and returns at most one error. ValidateTolerance is public so other validators can
 * apply the same bounds; WcfMasterToolValidator uses it for DefaultTolerance.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Pocket tolerance limits are inclusive: -10 to 10.
    /// </summary>
    public static class WcfPocketValidator
    {
        public const int MIN_POCKET_TOLERANCE = -10, MAX_POCKET_TOLERANCE = 10, DEFAULT_POCKET_TOLERANCE = 0;

        public static List<ValidationError> Validate(this WcfPocket item, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();

            ValidationError error;
            if(!ValidateTolerance(item.Tolerance, item.ID, out error))
            {
                errors.Add(error);
            }

            return errors;
        }

        /// <summary>
        /// A null tolerance means "not set" and passes. For example 10 passes and 11 fails.
        /// </summary>
        public static bool ValidateTolerance(int? tolerance, int itemId, out ValidationError error)
        {
            error = null;

            if(tolerance != null)
            {
                // Both ends pass: -10 and 10 are accepted, and -11 fails the first test.
                if(tolerance < MIN_POCKET_TOLERANCE || tolerance > MAX_POCKET_TOLERANCE)
                {
                    // The error carries the rejected value and the allowed range as text. For
                    // example, a tolerance of 11 is reported as "11" with the range "-10 : 10".
                    error = new ValidationError(itemId, ValidationErrorTypes.Invalid, FieldTypes.PocketId, tolerance.Value.ToString(), string.Format("{0} : {1}", MIN_POCKET_TOLERANCE, MAX_POCKET_TOLERANCE));
                    return false;
                }
            }

            return true;
        }
    }
}
