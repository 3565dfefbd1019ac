/*
 * Flags a region of interest whose origin is negative or whose size is not positive, returning at
 * most one error.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfRoiValidator
    {
        public static List<ValidationError> Validate(this WcfRoi item)
        {
            var validationErrors = new List<ValidationError>();

            // An origin of zero is allowed but a zero size is not, so X=0, Width=0 fails.
            if (item.X < 0 || item.Y < 0 || item.Width <= 0 || item.Height <= 0)
            {
                validationErrors.Add(new ValidationError(item.ID, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, item.LogInfo()));
            }

            return validationErrors;
        }
    }
}
