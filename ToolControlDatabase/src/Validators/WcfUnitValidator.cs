/*
 * Validates a WcfUnit: its custom text must be present and pass the shared custom text checks with
 * a 255 character limit, and a unit already in the database may not have its custom text changed.
 * All problems are returned together as one list.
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
    public static class WcfUnitValidator
    {
        public static List<ValidationError> Validate(this WcfUnit item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();

            var validationErrors = new List<ValidationError>();

            // Validate CustomText -- null is not allowed for custom text in general
            if (item.CustomText == null)
            {
                validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, "", nameof(WcfUnit.CustomText)));
            }
            else
            {
                validationErrors.AddRange(WcfCustomTextValidator.Validate(item.CustomText, FieldTypes.Name, item.Id, 255));
            }

            // Cannot change an already-assigned text
            var dbUnit = new WcfUnitGetter(dbConnection).GetByPrimaryKey(item.Id);
            if (dbUnit is not null)
            {
                // A null CustomText was already reported above, so it is not reported again as a
                // change; TextEqual decides whether the text differs from the stored one.
                if (item.CustomText is not null && !item.CustomText.TextEqual(dbUnit.CustomText))
                {
                    validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.Name, "", null));
                }
            }

            return validationErrors;
        }
    }
}
