/*
 * Requires a personal tool to have a part number, and fills a blank description with that part
 * number.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfPersonalToolValidator
    {
        public static List<ValidationError> Validate(this WcfPersonalTool item, DbConnection dbConnection = null, bool isServiceDb = true)
        {
            ExtensionMethods.CleanUpStringProperties(item);

            var errors = new List<ValidationError>();

            // The description is filled only when the part number is present, so an item that
            // fails keeps its blank description.
            if(string.IsNullOrWhiteSpace(item.PartNumber))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.PartNumber, string.Empty, null));
            }
            else if(string.IsNullOrWhiteSpace(item.Description))
                item.Description = item.PartNumber;

            return errors;
        }
    }
}
