/*
 * Validates an update to a master tool and to its maintenance schedules, kit template, quantity
 * monitors and master tool data, returning all errors found. The stored master tool is loaded once
 * by update.Id. It is passed to the master tool validator as the previous version, and its id
 * (null if nothing is stored) goes to the master-tool-data check. Each master maintenance must set
 * at least one overdue quantity, and no warning quantity may exceed its overdue quantity.
 * Maintenance type names are read from the database for the error messages.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfMasterToolUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfMasterToolUpdate update, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, bool isServiceDb)
        {
            ExtensionMethods.CleanUpStringProperties(update);

            List<ValidationError> errors = new List<ValidationError>();
            var dbMT = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(update.Id);
            // A null MasterTool is accepted when a stored master tool exists, so an update can
            // change only the related data. It is an error only for an id with no stored record.
            if (update.MasterTool == null)
            {
                if (dbMT == null)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, string.Empty, "MasterTool"));
                }
            }
            else
            {
                errors.AddRange(update.MasterTool.Validate(dbMT, dbConnection, update.UserDefinedFieldIndeces, udfCache));
            }

            if (update.MasterMaintenances != null)
            {
                foreach (var mm in update.MasterMaintenances)
                {
                    // Pairs each overdue and warning quantity with a display name so the same
                    // rules run over all four. A warning is reported per quantity when it exceeds
                    // overdue or overdue is null: Warning 10 with Overdue 7, or Warning 5 with
                    // Overdue null, each fail, while Warning equal to Overdue passes.
                    var complexDueQuantity = new[]
                    {
                        new { Name = GUIStrings.Days                     , Overdue = mm.OverdueDays         , Warning = mm.WarningDays         },
                        new { Name = GUIStrings.MaintenanceCycles        , Overdue = mm.OverdueMaintCycles  , Warning = mm.WarningMaintCycles  },
                        new { Name = GUIStrings.MaintenanceIssues        , Overdue = mm.OverdueIssues       , Warning = mm.WarningIssues       },
                        new { Name = GUIStrings.MaintenanceUses          , Overdue = mm.OverdueUses         , Warning = mm.WarningUses         },
                    };

                    // error if none of the 4 overdue quantities is set
                    if (complexDueQuantity.All(ml => (ml.Overdue ?? 0) == 0))
                    {
                        // Zero counts as unset, so OverdueDays 0 with the other three null still
                        // fails. The error text is the maintenance type's display name, or empty
                        // if that name is null.
                        errors.Add(new ValidationError(update.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Overdue, string.Empty, GetMaintenanceTypeName(mm.MaintenanceTypeId, dbConnection) ?? ""));
                    }
                    else
                    {
                        // error if warning won't come before overdue
                        complexDueQuantity.Where(ml => ml.Warning != null && (ml.Overdue == null || ml.Warning > ml.Overdue))
                                            .ToList()
                                            .ForEach(ml => errors.Add(new ValidationError(update.Id, ValidationErrorTypes.Invalid, FieldTypes.Warning, ml.Name, GetMaintenanceTypeName(mm.MaintenanceTypeId, dbConnection) + ": " + ml.Name + "\n" + GUIStrings.MaintenanceWarningMustBeLessThanStandardPeriod)));
                    }
                }
            }

            if (update.KitTemplate != null)
            {
                errors.AddRange(update.KitTemplate.Validate(dbConnection, udfCache));
            }

            if (update.ToolQuantityMonitors != null)
            {
                errors.AddRange(update.ToolQuantityMonitors.Validate());
            }

            // dbMT?.Id passes null when no stored master tool matched update.Id.
            if (update.MasterToolData != null)
                errors.AddRange(update.MasterToolData.Validate(dbMT?.Id));

            return errors;
        }

        /// <summary>
        /// Loads the maintenance type by id for its display name. Every call queries the database,
        /// once for each error message that uses it.
        /// </summary>
        static string GetMaintenanceTypeName(int id, DbConnection dbConnection) => new WcfMaintenanceTypeGetter(dbConnection).GetByPrimaryKey(id).DisplayName;
    }
}
