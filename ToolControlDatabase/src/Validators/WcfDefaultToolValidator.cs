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
    /// Static class for validating <see cref="WcfDefaultTool"/> objects.
    /// </summary>
    public static class WcfDefaultToolValidator
    {
        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="update">item to be validated.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfDefaultTool update, DbConnection dbConnection, bool isServiceDb)
        {
            update.CleanUpStringProperties();
            var validationErrors = new List<ValidationError>();

            // Part number errors are reported under FieldTypes.Name.
            if (string.IsNullOrWhiteSpace(update.PartNumber))
            {
                validationErrors.Add(new ValidationError(update.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, update.PartNumber));
            }

            if (string.IsNullOrWhiteSpace(update.Description))
            {
                validationErrors.Add(new ValidationError(update.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Description, update.Description));
            }

            return validationErrors;
        }
    }
}
