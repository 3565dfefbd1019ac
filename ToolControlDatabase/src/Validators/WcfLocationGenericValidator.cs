/*
 * Validates a location generic and returns its errors. Its strings are cleaned up in place first.
 * The name must not be blank and must not belong to another generic. The stored copy is then
 * compared with the incoming one. The reference checks run only when an active generic is being
 * switched to deactivated. Those checks ask whether any master tool kit template, or any concrete
 * tool kit row, still points at the generic. Each table that still references it adds one InUse
 * error. The error names the first such reference by its parent and child ids.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfLocationGenericValidator
    {
        public static List<ValidationError> Validate(this WcfLocationGeneric generic, DbConnection dbConnection, bool isServiceDb)
        {
            generic.CleanUpStringProperties();

            var validationErrors = new List<ValidationError>();

            // A single LocationGenericDb serves both the name lookup and the Id lookup.
            // isServiceDb is used only here.
            var locationGenericDb = new LocationGenericDb(dbConnection, isServiceDb);

            if (string.IsNullOrWhiteSpace(generic.Name))
            {
                validationErrors.Add(new ValidationError(generic.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, generic.Name));
            }
            else
            {
                var existingId = locationGenericDb.GetIdByName(generic.Name);
                // An Id of -1 is treated as no generic having this name.
                if (existingId != -1 && existingId != generic.Id)
                {
                    validationErrors.Add(new ValidationError(generic.Id, FieldTypes.Name, existingId, generic.Name));
                }
            }

            // A null result means there is no stored row, such as for a new generic. A null
            // result, or a row that is already deactivated, skips the reference checks, so only
            // the change from active to deactivated is blocked.
            var existingGeneric = locationGenericDb.GetById(generic.Id);
            if (existingGeneric != null && !existingGeneric.Deactivated && generic.Deactivated)
            {
                var kitReferences = new WcfMasterToolParentChildGetter(dbConnection, null, null).FilterByLocationGenericsId(generic.Id);
                // Only the first template reference goes into the error, however many there are.
                if (kitReferences.Count() > 0)
                {
                    var reference = kitReferences[0];
                    validationErrors.Add(new ValidationError(generic.Id, ValidationErrorTypes.InUse, FieldTypes.Deactivated, $"{nameof(WcfToolsParentChild.ParentId)}={reference.ParentId}; {nameof(WcfToolsParentChild.ChildId)}={reference.ChildId};", $"{GUIStrings.MasterTool}: {GUIStrings.Kit}"));
                }
                // Concrete tool kits are checked separately from the master templates above, so
                // deactivation can give up to two InUse errors.
                var kitReferences2 = new WcfToolsParentChildGetter(dbConnection, null, null).FilterByLocationGenericId(generic.Id);
                if (kitReferences2.Count() > 0)
                {
                    var reference = kitReferences2[0];
                    validationErrors.Add(new ValidationError(generic.Id, ValidationErrorTypes.InUse, FieldTypes.Deactivated, $"{nameof(WcfToolsParentChild.ParentId)}={reference.ParentId}; {nameof(WcfToolsParentChild.ChildId)}={reference.ChildId};", $"{GUIStrings.Tool}: {GUIStrings.Kit}"));
                }
            }

            return validationErrors;
        }
    }
}
