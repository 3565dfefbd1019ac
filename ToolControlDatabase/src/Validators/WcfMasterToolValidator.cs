/*
 * Validates one master tool against its previously stored version and the database, collecting
 * every error. Deactivation is refused while the tool lookup finds instances of the master tool.
 * Issue behavior may not change once stored, and Device behavior can neither be set on a new
 * master tool nor go with a changed part number. Part number and description are required. The
 * default tolerance goes to the pocket validator, the tag to ValidateTag, and the user-defined
 * fields to their own validator. The item's strings are cleaned in place first.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfMasterToolValidator
    {
        public static List<ValidationError> Validate(this WcfMasterTool item,
                                                     WcfMasterTool previous,
                                                     DbConnection dbConnection,
                                                     int[] userDefinedFieldIndeces,
                                                     IUserDefinedFieldCacheProvider udfCache)
        {
            ExtensionMethods.CleanUpStringProperties(item);

            var errors = new List<ValidationError>();

            if(item.Deactivated)
            {
                var activeToolCount = new WcfToolGetter(dbConnection).FilterByMasterToolId(item.Id, false).Count;
                // The instance count is the error's value, for example "2", so the user sees how
                // many tools block deactivation.
                if(activeToolCount > 0)
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, activeToolCount.ToString(), GUIStrings.ToolInstances + ": " + GUIStrings.MustBeEmpty));
            }

            // For Device behavior, a new master tool (previous null) is refused, and an existing
            // one may not change its part number.
            if (item.IssueBehavior == IssueBehavior.Device)
            {
                if (previous == null)
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.IssueBehavior, item.IssueBehavior.ToString(), string.Format("{0} != {1}", "IssueBehavior", IssueBehavior.Device)));
                if (previous != null && previous.PartNumber != item.PartNumber) // don't simply use PartNumber as key in tool def table - different consumables can have same partNumber but different tool behavior
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.PartNumber, item.PartNumber, string.Format("{0}: {1}", "IssueBehavior", IssueBehavior.Device)));
            }

            // This applies to every behavior. A switch to Device with a changed part number
            // therefore yields two errors, this one and the part-number error above.
            if(previous != null && previous.IssueBehavior != item.IssueBehavior)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.IssueBehavior, item.IssueBehavior.ToString(), string.Format("{0}: {1}", GUIStrings.Previous, previous.IssueBehavior)));
            }

            if(string.IsNullOrWhiteSpace(item.PartNumber))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.PartNumber, item.PartNumber, null));
            }

            if(string.IsNullOrWhiteSpace(item.Description))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Description, item.Description, null));
            }

            ValidationError error;
            // The single error variable is shared by both out calls; each result is only read when
            // its call returns false.
            if (!WcfPocketValidator.ValidateTolerance(item.DefaultTolerance, item.Id, out error))
            {
                errors.Add(error);
            }

            if(!ValidateTag(item.Tag, item.Id, dbConnection, out error))
            {
                errors.Add(error);
            }

            if (item.UserDefinedFields != null)
            {
                // The user-defined field indexes given by the caller are passed through together
                // with the MasterTool target.
                errors.AddRange(item.UserDefinedFields.Validate(userDefinedFieldIndeces, item.Id, udfCache, dbConnection, UserDefinedFieldTargets.MasterTool));
            }

            return errors;
        }

        /// <summary>
        /// A null tag passes. Unlike the location tag check, a blank tag is not rejected here. Only
        /// a length over 256, or an existing tag whose MasterToolID differs from masterToolId,
        /// fails.
        /// </summary>
        public static bool ValidateTag(string newTag, int masterToolId, DbConnection dbConnection, out ValidationError error)
        {
            error = null;

            if(newTag != null)
            {
                if(newTag.Length > 256)
                {
                    error = new ValidationError(masterToolId, ValidationErrorTypes.ExceedsMaxLength, FieldTypes.Tag, newTag, string.Format("< {0}", 256));
                    return false;
                }
                else if(new TagDb(dbConnection).GetByTag(newTag) is WcfTag existingTag && existingTag.MasterToolID != masterToolId)
                {
                    error = TagValidator.BuildTagCollisionError(existingTag, masterToolId);
                    return false;
                }
            }

            return true;
        }
    }
}
