/*
 * Validates an update that assigns child tools to a parent tool as a kit. The parent tool comes
 * from the update or the database, and its master's issue behavior decides whether kit children
 * are allowed. The child list is then checked for duplicates, and each child is loaded to check
 * its location, deactivation, membership in another kit and pocket assignment. All errors are
 * collected into one list.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfKitToolValidator
    {
        public static List<ValidationError> Validate(WcfToolUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            var errors = new List<ValidationError>();

            var masterDb = new MasterToolDb(dbConnection, isServiceDb);
            var toolDb = new ToolsDb(dbConnection, isServiceDb);
            var toolsParentChildDb = new ToolsParentChildDb(dbConnection);

            // update.Tool takes precedence; the database is read by ToolID only when it is null.
            var parentTool = update.Tool ?? toolDb.GetById(update.ToolID);
            var parentIB = masterDb.GetById(parentTool.MasterToolID).IssueBehavior;

            // A non-kit parent with no kit tools is valid and returns at once; with kit tools it
            // records an error but still runs the per-child checks below.
            if (parentIB != IssueBehavior.Kit)
            {
                if (update.KitTools.Count() > 0)
                {
                    errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.Invalid,
                        FieldTypes.GeneralMember, parentIB.ToString(),
                        GUIStrings.Kit + " " + GUIStrings.IssueBehavior + ": " + GUIStrings.Invalid));
                }
                else
                {
                    return errors;
                }
            }

            // Relies on the element type's equality, so duplicates are found only when Distinct
            // treats two entries as equal.
            var unique = update.KitTools.Distinct().Count() == update.KitTools.Count();
            if (!unique)
            {
                errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.Invalid,
                    FieldTypes.GeneralMember, string.Empty,
                    GUIStrings.Kit + " " + GUIStrings.ToolID + ": " + GUIStrings.NotUnique));
            }

            // Entries without a ChildId are skipped and get none of the per-child checks.
            foreach (var kitID in update.KitTools.Where(kt => kt.ChildId.HasValue).Select(kt => kt.ChildId.Value))
            {
                var childTool = toolDb.GetById(kitID);
                var childMaster = masterDb.GetById(childTool.MasterToolID);

                if (parentTool.DeviceLocationID != childTool.DeviceLocationID)
                {
                    errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.Invalid,
                        FieldTypes.LocationId,
                        $"{parentTool.DeviceLocationID} <> {childTool.DeviceLocationID}", kitID.ToString()));
                }

                if (childTool.Deactivated)
                {
                    errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.Invalid,
                        FieldTypes.Deactivated, string.Empty,
                        $"{GUIStrings.Kit} {GUIStrings.Tool}: {kitID}"));
                }

                var allPocketTools = toolsParentChildDb.GetListOfAll();
                // Links whose parent is this tool are ignored, so re-saving a kit with its current
                // children does not report them as already in a kit.
                var kitExists =
                    allPocketTools.Any(x => x.ParentId != update.ToolID && x.ChildId == kitID);
                if (kitExists)
                {
                    errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.Invalid,
                        FieldTypes.GeneralMember, string.Empty,
                        $"{GUIStrings.ToolAlreadyInKit}: {kitID}"));
                }

                // A tool that already sits in a pocket is rejected as a kit member.
                if (childTool.PocketID != null)
                {
                    errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.Invalid,
                        FieldTypes.GeneralMember, string.Empty,
                        $"{GUIStrings.KitToolHasPocket}: {kitID}"));
                }
            }

            return errors;
        }
    }
}
