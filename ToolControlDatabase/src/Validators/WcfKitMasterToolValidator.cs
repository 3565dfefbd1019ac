/*
 * Checks kit template entries that link a parent master tool to child master tools. Each entry's
 * quantities are checked, and the child master is fetched from the database only when a reload
 * quantity is set. Entries are then grouped by parent, child and generic location to report
 * duplicates. Errors are collected and returned rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfKitMasterToolValidator
    {
        public static List<ValidationError> Validate(this WcfKitMasterTool[] template, DbConnection dbConnection,
            bool isServiceDb)
        {
            var errors = new List<ValidationError>();

            foreach (var mt in template)
            {
                // The lambda defers creating the MasterToolDb and loading the child, so entries
                // without a reload quantity never touch the database.
                errors.AddRange(
                    ValidateQuantities(mt,
                        () => { return new Update.MasterToolDb(dbConnection, isServiceDb).GetById(mt.ChildId); }));
            }

            var toolGroups = template.GroupBy(t => t.ParentId);
            foreach (var toolGroup in toolGroups)
            {
                var parentId = toolGroup.Key;

                var groupedByChild = toolGroup.GroupBy(p => p.ChildId);
                foreach (var mtGroup in groupedByChild)
                {
                    var childId = mtGroup.Key;

                    var mtGenericGroups = mtGroup.GroupBy(c => c.LocationGenericsId);
                    foreach (var mtGenericGroup in mtGenericGroups)
                    {
                        var cloc = mtGenericGroup.Key;
                        // Produces one NotUnique error per duplicate group, however many copies it
                        // holds: three entries with parent 4, child 9 and the same
                        // LocationGenericsId give a single error for parent 4.
                        if (mtGenericGroup.Count() > 1)
                        {
                            errors.Add(new ValidationError(parentId, ValidationErrorTypes.NotUnique,
                                FieldTypes.GeneralMember,
                                string.Format("{0}={1}; {2}={3};", "ChildId", childId, "LocationGenericsId", cloc),
                                GUIStrings.MasterTool + ":" + GUIStrings.Kit));
                        }
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Overload for callers that already hold the child master; it wraps the master in a lambda
        /// so both paths share the same checks.
        /// </summary>
        public static List<ValidationError> ValidateQuantities(this WcfKitMasterTool kitTemplateTool,
            WcfMasterTool childMaster)
        {
            return ValidateQuantities(kitTemplateTool, () => childMaster);
        }

        private static List<ValidationError> ValidateQuantities(this WcfKitMasterTool kitTemplateTool,
            Func<WcfMasterTool> getChildMaster)
        {
            var errors = new List<ValidationError>();

            if (kitTemplateTool.MinQuantity <= 0)
            {
                errors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Invalid,
                    FieldTypes.MinQuantity,
                    kitTemplateTool.MinQuantity.ToString(), "> 0"));
            }

            // Reload quantity applies only to non-durable children; a durable child with any
            // reload quantity is an error, and the reload-versus-minimum comparison is skipped for
            // it.
            if (kitTemplateTool.ReloadQuantity != null)
            {
                var childMaster = getChildMaster();
                if (childMaster.IssueBehavior.IsDurable())
                {
                    errors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Invalid,
                        FieldTypes.ReloadQuantity,
                        childMaster.IssueBehavior.ToString(),
                        null));
                }
                else if (kitTemplateTool.ReloadQuantity < kitTemplateTool.MinQuantity)
                {
                    errors.Add(new ValidationError(kitTemplateTool.ParentId, ValidationErrorTypes.Invalid,
                        FieldTypes.ReloadQuantity,
                        $"{kitTemplateTool.ReloadQuantity} < {kitTemplateTool.MinQuantity}",
                        null));
                }
            }

            return errors;
        }
    }
}
