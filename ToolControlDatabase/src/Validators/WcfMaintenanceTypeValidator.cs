/*
 * Checks a maintenance type's custom text. Strings are cleaned first; a missing text gives one
 * blank-field error, and a present text goes to its own Validate with the Name field, the item id
 * and the 255 limit.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// A maintenance type needs its custom text, and that text is limited to 255 characters.
    /// </summary>
    public static class WcfMaintenanceTypeValidator
    {
        public static List<ValidationError> Validate(this WcfMaintenanceType item, DbConnection dbConnection, bool isServiceDb)
        {
            ExtensionMethods.CleanUpStringProperties(item);

            var errors = new List<ValidationError>();
            // Only a null text is rejected here. Any checks on a text that is present come from
            // the Validate call below.
            if (item.CustomText == null)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, string.Empty));
            }
            else
            {
                errors.AddRange(item.CustomText.Validate(FieldTypes.Name, item.Id, 255));
            }

            return errors;
        }
    }
}
