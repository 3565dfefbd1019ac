/*
 * Checks a group before it is saved and returns its validation errors, or an empty list when there
 * are none. The item's string properties are cleaned up first, which changes the item in place.
 * The name must not be blank, and no other group may already use it. The home location must exist,
 * be active and have a type that counts as a valid general home location.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfGroupValidator
    {
        public static List<ValidationError> Validate(this WcfGroup item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();

            var errors = new List<ValidationError>();

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, item.Name));
            }
            else
            {
                var existing = new WcfGroupGetter(dbConnection, null, null).GetByName(item.Name);
                // A match with the same Id is this group being saved again, so only a different Id
                // counts as a name conflict.
                if (existing != null && existing.Id != item.Id)
                {
                    errors.Add(new ValidationError(item.Id, FieldTypes.Name, existing.Id, item.Name));
                }
            }

            var homeLocation = new WcfLocationGetter(dbConnection, null, null).GetByPrimaryKey(item.HomeLocationId);
            if (homeLocation == null || homeLocation.Deactivated || !homeLocation.LocationType.IsValidGeneralHomeLocation())
            {
                // homeLocation may be null here, so the reported value falls back to null instead
                // of a display name.
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.HomeLocation, homeLocation?.DisplayName));
            }

            return errors;
        }
    }
}
