/*
 * Validates the child rows of master tool kit templates. Each row's child master tool is looked up
 * to check that it exists, that its issue behavior can be a kit child and that its quantities are
 * valid. Repeated rows are then found by grouping. The issue behavior error comes from
 * WcfToolsParentChildValidator's helper, so master kits and tool kits report it in the same form.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfMasterToolParentChildValidator
    {
        /// <summary>
        /// Every ChildId must resolve to a master tool; one that does not gives a NotFound error
        /// and skips the issue behavior and quantity checks.
        /// </summary>
        public static List<ValidationError> Validate(this WcfMasterToolParentChild[] template, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            var validationErrors = new List<ValidationError>();

            WcfMasterToolGetter wcfMasterToolGetter = new(dbConnection, udfCache, null, null);
            // masterChildren is a deferred query. Each of the three AddRange calls below
            // enumerates it again and repeats GetByPrimaryKey for every row.
            var masterChildren = from t in template select new { Template = t, MasterChild = wcfMasterToolGetter.GetByPrimaryKey(t.ChildId) };

            // Every error is keyed by the row's ParentId, and the unresolved ChildId is the
            // reported value.
            validationErrors.AddRange(from twc in masterChildren where twc.MasterChild == null select new ValidationError(twc.Template.ParentId, ValidationErrorTypes.NotFound, FieldTypes.ChildId, twc.Template.ChildId.ToString()));

            validationErrors.AddRange(from twc in masterChildren where twc.MasterChild != null && !twc.MasterChild.IssueBehavior.ValidToolChild() select WcfToolsParentChildValidator.CreateIssueBehaviorValidationError(twc.Template.ParentId, twc.Template.ChildId, twc.MasterChild.IssueBehavior));

            // Quantity checks run only for resolved children, because ValidateQuantities reads
            // childMaster.IssueBehavior.
            validationErrors.AddRange(masterChildren.Where(twc => twc.MasterChild != null).SelectMany(twc => twc.Template.ValidateQuantities(twc.MasterChild)));

            // find duplicate ChildId / LocationGenerics pairs
            var groupedByParentId = from t in template group t by t.ParentId;
            // Rows are nested by ParentId, then ChildId, then LocationGenericsId, and null
            // LocationGenericsId values group together. For example, two or three rows with parent
            // 1, child 4 and null generic still give exactly one NotUnique error for that group.
            foreach (var parentGroup in groupedByParentId)
            {
                int parentId = parentGroup.Key;
                var groupedByChildId = from p in parentGroup group p by p.ChildId;
                foreach (var childGroup in groupedByChildId)
                {
                    int childId = childGroup.Key;
                    var groupedByLocGenId = from c in childGroup group c by c.LocationGenericsId;
                    foreach (var locGenGroup in groupedByLocGenId)
                    {
                        int? locGenId = locGenGroup.Key;
                        if (locGenGroup.Count() > 1)
                        {
                            validationErrors.Add(new ValidationError(parentId, ValidationErrorTypes.NotUnique, FieldTypes.GeneralMember, $"{nameof(WcfMasterToolParentChild.ChildId)}={childId}; {nameof(WcfMasterToolParentChild.LocationGenericsId)}={locGenId};", $"{GUIStrings.MasterTool}:{GUIStrings.Kit}"));
                        }
                    }
                }
            }

            return validationErrors;
        }

        /// <summary>
        /// Checks one template row's quantities against its child master tool. A single row can get
        /// both a MinQuantity error and a ReloadQuantity error.
        /// </summary>
        public static List<ValidationError> ValidateQuantities(this WcfMasterToolParentChild kitTemplateTool, WcfMasterTool childMaster)
        {
            var validationErrors = new List<ValidationError>();

            // Zero and negative minimums are rejected, and the message gives the rule "> 0".
            if (kitTemplateTool.MinQuantity <= 0)
            {
                validationErrors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Invalid, FieldTypes.MinQuantity, kitTemplateTool.MinQuantity.ToString(), "> 0"));
            }

            // Durable Issue Behavior should have null ReloadQuantity; all others should have ReloadQuantity >= MinQuantity
            if (kitTemplateTool.ReloadQuantity != null)
            {
                // For a durable child, any non-null reload quantity is an error, whatever its
                // value.
                if (childMaster.IssueBehavior.IsDurable())
                {
                    validationErrors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Invalid, FieldTypes.ReloadQuantity, childMaster.IssueBehavior.ToString()));
                }
                else if (kitTemplateTool.ReloadQuantity < kitTemplateTool.MinQuantity)
                {
                    // For example, ReloadQuantity 2 with MinQuantity 3 reports "2 < 3". Equal
                    // values pass.
                    validationErrors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Invalid, FieldTypes.ReloadQuantity, $"{kitTemplateTool.ReloadQuantity} < {kitTemplateTool.MinQuantity}"));
                }
            }

            return validationErrors;
        }
    }
}
