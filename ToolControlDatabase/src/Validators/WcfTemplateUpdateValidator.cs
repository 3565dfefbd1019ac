/*
 * Checks a WcfTemplateUpdate's name through LocationTemplateDb. The name must not be blank, a new
 * template must not reuse another template's name, and an existing template's name cannot be
 * changed.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDatabase.Validators
{
    public static class WcfTemplateUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfTemplateUpdate item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            var result = new List<ValidationError>();
            var locationTemplateDb = new LocationTemplateDb(dbConnection, isServiceDb);

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                // Name must be specified
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, item.Name));
            }
            else
            {
                // Check for non-unique template name (we already know this name is not empty)
                var curItem = locationTemplateDb.GetById(item.Id);

                // When GetById returns null, no template is stored under this Id, so the item is
                // treated as an insert.
                if (curItem == null)
                {
                    // A new record being added ... just check for non-unique Name value
                    var newTemplateId = locationTemplateDb.GetIdByName(item.Name);
                    // A result of -1 from GetIdByName is treated as no template having that name.
                    if (newTemplateId != -1 && newTemplateId != item.Id)
                    {
                        result.Add(new ValidationError(item.Id, FieldTypes.Name, newTemplateId, item.Name));
                    }
                }
                else if (curItem.Name != item.Name)
                {
                    // The comparison above is case-sensitive, so renaming an existing template
                    // from "Main" to "main" is also reported as a prohibited change.
                    result.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.Name, item.Name));
                }
            }

            return result;
        }
    }
}
