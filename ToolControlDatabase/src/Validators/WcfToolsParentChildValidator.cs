/*
 * Validates the child rows of a tool kit against the parent tool and its issue behavior. A parent
 * that is not a kit returns an empty list when it has no rows. If it does have rows, one Invalid
 * error is added and the remaining checks still run. The rows are checked as a set for repeats and
 * for rows that name no child. Each resolvable child is then checked for issue behavior, location,
 * deactivation, pocket and membership in another kit. Master issue behaviors come from a primary
 * key cache built once. All parent-child rows are loaded at most once, and only when needed.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlDatabase.Update;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfToolsParentChildValidator
    {
        public static List<ValidationError> Validate(this WcfToolsParentChild[] parentChilds, WcfTool parentTool, IssueBehavior parentIssueBehavior, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            var validationErrors = new List<ValidationError>();

            WcfToolGetter wcfToolGetter = new (dbConnection, null, null);

            if (parentIssueBehavior != IssueBehavior.Kit)
            {
                // With a non-kit parent and some rows, validation continues, so this error can
                // appear together with the ones below.
                if(parentChilds.Count() != 0)
                    validationErrors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, parentIssueBehavior.ToString(), GUIStrings.Kit + " " + GUIStrings.IssueBehavior + ": " + GUIStrings.Invalid));
                else
                    return new List<ValidationError>();
            }

            // Distinct uses WcfToolsParentChild's default equality comparer, so what counts as a
            // repeated row depends on how that type defines equality.
            if(parentChilds.Distinct().Count() != parentChilds.Count())
            {
                validationErrors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty, GUIStrings.Kit + " " + GUIStrings.ToolID + ": " + GUIStrings.NotUnique));
            }

            if(parentChilds.Any(kt => kt.NewChildTool == null && kt.ChildId == null && kt.ChildMasterId == null))
            {
                validationErrors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty, $"ParentChild updates must contain either NewChildTool, ChildId or ChildMasterId"));
            }

            // This stays null until the first existing child needs the membership check below, so
            // kits with only new children never load the table.
            List<WcfToolsParentChild> allToolParentChild = null;
            var masterCache = new WcfMasterToolGetter(dbConnection, udfCache, null, null).GetPrimaryKeyCache();

            foreach (var kt in parentChilds)
            {
                // A new child's ToolChange takes precedence over ChildId. A row that gives only
                // ChildMasterId resolves to null and skips every per-child check.
                var childTool = kt.NewChildTool?.ToolChange ?? (kt.ChildId.HasValue ? wcfToolGetter.GetByPrimaryKey(kt.ChildId.Value) : null);

                if(childTool != null)
                {
                    // The behavior in a new tool's master info wins. Otherwise it comes from the
                    // cached master of the child's MasterToolID.
                    var childBehavior = kt.NewChildTool?.NewToolMasterInfo?.IssueBehavior ?? masterCache.Get(childTool.MasterToolID).IssueBehavior;
                    if (!childBehavior.ValidToolChild())
                    {
                        // kt.ChildId is null for a new child, in which case the helper reports
                        // GUIStrings.New.
                        validationErrors.Add(CreateIssueBehaviorValidationError(kt.ParentId, kt.ChildId, childBehavior));
                    }

                    var childTool_ID = childTool.ID;
                    // A kit child must share the parent's DeviceLocationID. The message shows both
                    // ids, for example "3 <> 8".
                    if (parentTool.DeviceLocationID != childTool.DeviceLocationID)
                    {
                        validationErrors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.Invalid, FieldTypes.LocationId, $"{parentTool.DeviceLocationID} <> {childTool.DeviceLocationID}", childTool_ID.ToString()));
                    }

                    if (childTool.Deactivated)
                    {
                        validationErrors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.Invalid, FieldTypes.Deactivated, string.Empty, $"{GUIStrings.Kit} {GUIStrings.Tool}: {childTool_ID}"));
                    }

                    if (childTool.PocketID != null)
                    {
                        validationErrors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty, $"{GUIStrings.KitToolHasPocket}: {childTool_ID}"));
                    }

                    // Only existing children referenced by ChildId are checked against other kits.
                    // A new child tool has no stored kit rows yet.
                    if (kt.NewChildTool == null && kt.ChildId != null)
                    {

                        // necessary to get WcfToolsParentChild items from DB, because installed kit tools and secondary numbers are never changed in the UI
                        if (allToolParentChild == null)
                        {
                            allToolParentChild = new WcfToolsParentChildGetter(dbConnection, null, null).GetAll();
                        }

                        // Rows of this same parent are excluded, so saving the same kit again does
                        // not flag its own children.
                        if (allToolParentChild.Any(x => x.ParentId != parentTool.ID && x.ChildId == childTool_ID))
                        {
                            validationErrors.Add(new ValidationError(parentTool.ID, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty, $"{GUIStrings.ToolAlreadyInKit}: {childTool_ID}"));
                        }
                    }
                }
            }

            return validationErrors;
        }

        /// <summary>
        /// Builds the shared Invalid ChildId error. A null childId is shown as GUIStrings.New.
        /// </summary>
        public static ValidationError CreateIssueBehaviorValidationError(int parentId, int? childId, IssueBehavior issueBehavior)
        {
            return new ValidationError(parentId, ValidationErrorTypes.Invalid, FieldTypes.ChildId, childId?.ToString() ?? GUIStrings.New, $"{GUIStrings.IssueBehavior}: {issueBehavior}");
        }
    }
}
