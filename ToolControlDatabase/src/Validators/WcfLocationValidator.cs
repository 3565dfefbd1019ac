/*
 * Validates a single location record and its tag, collecting errors in a list. Validate checks
 * deactivation against protection and against the parent's state. It forbids a type change
 * relative to the stored copy, requires a name, keeps the customer id unique, and hands the tag to
 * ValidateTag. Validate also edits its argument: strings are cleaned up, and a whitespace-only
 * customer id is set to null. ValidateTag is public and reports at most one error through its out
 * parameter.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfLocationValidator
    {
        /// <summary>
        /// oldItem is the stored version, or null for a location not yet saved; in that case the
        /// type-change check is skipped.
        /// </summary>
        public static List<ValidationError> Validate(this WcfLocation item, WcfLocation oldItem, DbConnection dbConnection, bool isServiceDb)
        {
            ExtensionMethods.CleanUpStringProperties(item);

            var errors = new List<ValidationError>();

            // A deactivated location is checked only for protection. An active one is checked
            // against its parent instead, so a location under a deactivated parent cannot be
            // changed.
            if(item.Deactivated)
            {
                if (item.IsProtectedLocation())
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember, string.Empty, "Cannot deactivate protected location."));
                }
            }
            else
            {
                var parentLocation = new WcfLocationGetter(dbConnection).GetByChildLocationId(item.Id);
                // A null parent from the getter counts as not deactivated.
                if(parentLocation?.Deactivated ?? false)
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember, string.Empty, "Cannot change child of deactivated location."));
                }
            }

            if(oldItem != null && item.LocationType != oldItem.LocationType)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.LocationType, string.Empty, string.Format("Cannot change the location type of a location: from {0} to {1}", oldItem.LocationType, item.LocationType)));
            }

            if(string.IsNullOrWhiteSpace(item.Name))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, item.Name, null));
            }

            // validate custom id
            if(item.CustomerId != null)
            {
                // A whitespace-only customer id is cleared to null on the item itself rather than
                // reported as an error.
                if(string.IsNullOrWhiteSpace(item.CustomerId))
                {
                    item.CustomerId = null;
                }
                else
                {
                    var existingItem = new WcfLocationGetter(dbConnection).GetByCustomerId(item.CustomerId);
                    // A customer id held by another location is a duplicate, but the location's
                    // own row may keep it. This constructor takes the conflicting location's id in
                    // place of an error type.
                    if(existingItem != null && existingItem.Id != item.Id)
                        errors.Add(new ValidationError(item.Id, FieldTypes.CustomerId, existingItem.Id, item.CustomerId, null));
                }
            }

            // validate tag
            ValidationError error;
            // error is only read when ValidateTag returns false, which is the only case where it
            // is set to non-null.
            if(!ValidateTag(item.Tag, item.Id, dbConnection, out error))
            {
                errors.Add(error);
            }

            return errors;
        }

        /// <summary>
        /// A null tag means no tag and passes. The checks run in order: blank, longer than 256
        /// characters, then an existing tag. The first failure sets error and returns false, so a
        /// 257-character tag fails before the database is queried.
        /// </summary>
        public static bool ValidateTag(string tag, int locationId, DbConnection dbConnection, out ValidationError error)
        {
            error = null;

            if(tag != null)
            {
                if(string.IsNullOrWhiteSpace(tag))
                {
                    error = new ValidationError(locationId, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Tag, tag);
                    return false;
                }
                else if(tag.Length > 256)
                {
                    error = new ValidationError(locationId, ValidationErrorTypes.ExceedsMaxLength, FieldTypes.Tag, tag, string.Format("< {0}", 256));
                    return false;
                }
                else if(new TagDb(dbConnection).GetByTag(tag) is WcfTag existingTag && existingTag.LocationId != locationId)
                {
                    error = TagValidator.BuildTagCollisionError(existingTag, locationId);
                    return false;
                }
            }

            return true;
        }
    }
}
