/*
 * Validates a profile's name: it must not be blank and must not match another active profile. A
 * profile that has a replacement profile id returns no errors and skips every check.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfProfileValidator
    {
        public static List<ValidationError> Validate(this WcfProfile item, DbConnection dbConnection, bool isServiceDb)
        {
            ExtensionMethods.CleanUpStringProperties(item);

            var errors = new List<ValidationError>();

            var pDb = new ProfileDb(dbConnection, isServiceDb);

            if(item.ReplacementProfileId != null) // ignore
            {
                return errors;
            }
            if(string.IsNullOrWhiteSpace(item.Name))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, item.Name, null));
            }
            else
            {
                // -1 means no active profile has this name. A match with the profile's own id is
                // allowed, so saving profile 4 under its current name passes.
                int existingId = pDb.GetActiveIdByName(item.Name);
                if((existingId != -1) && (existingId != item.Id))
                {
                    errors.Add(new ValidationError(item.Id, FieldTypes.Name, existingId, item.Name, null));
                }
            }

            return errors;
        }
    }
}
