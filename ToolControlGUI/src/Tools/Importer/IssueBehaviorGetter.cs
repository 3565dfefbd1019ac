/*
 * Reads the issue behavior for each imported tool row, either from a mapped spreadsheet column or
 * from a single value the user picks once for the whole import. Restart must run before any row is
 * read, because it sets both the column index and the override. When no column is mapped, the user
 * is prompted once and that choice is returned for every row. Otherwise each row's cell text is
 * matched, ignoring case, against the localized behavior names, and a blank or unmatched cell
 * raises a validation exception.
 */
using System.Collections.Generic;
using System.Data;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Importer
{
    internal class IssueBehaviorGetter : AbstractToolImporterGetter
    {
        /// <summary>
        /// Set by Restart; when non-null it replaces the per-row column value for every row.
        /// </summary>
        private IssueBehavior? mIssueBehaviorOverride;
        private int mColumnIndex;
        

        public IssueBehaviorGetter(IDisplayManagerInfo info) : base(info, false)
        { 
        }

        public void Restart(NameId[] mappedColumns)
        {
            // A negative index is treated as no column mapped, which triggers the prompt below.
            mColumnIndex = FindMappedColumn(10, mappedColumns);
            mIssueBehaviorOverride = GetGlobalIssueBehavior();
        }

        private IssueBehavior? GetGlobalIssueBehavior()
        {
            // follows same ordering as displayed
            IssueBehavior? globalIssueBehavior = null;
            if (mColumnIndex < 0)
            {
                // The prompt's first option covers both Durable and Kit and maps to Durable, so
                // Kit can only come from a mapped column. The returned value is whatever the
                // chosen option's action assigned to the captured local, and it stays null if none
                // of the actions ran.
                CreatePromptAndWaitForResult(
                    GUIStrings.Select + ": " + GUIStrings.IssueBehavior, new List<(string, System.Action)>
                    {
                        (EnumStrings.IssueBehavior_Durable + " / " + EnumStrings.IssueBehavior_Kit,
                            () => globalIssueBehavior = IssueBehavior.Durable),
                        (EnumStrings.IssueBehavior_Consumable,
                            () => globalIssueBehavior = IssueBehavior.Consumable),
                        (EnumStrings.IssueBehavior_ReturnableConsumable,
                            () => globalIssueBehavior = IssueBehavior.ReturnableConsumable)
                    }, ConditionLocations.Tool_Importer_TryImportExcel_SelectIssueBehavior);
            }

            return globalIssueBehavior;
        }


        public IssueBehavior GetIssueBehaviorField(DataRow row)
        {
            // An override only exists when the column was unmapped, so rows are never read in that
            // case.
            if (mIssueBehaviorOverride != null)
            {
                return mIssueBehaviorOverride.Value;
            }

            var rawValue = ImporterHelpers.GetString(row, mColumnIndex);

            if (string.IsNullOrEmpty(rawValue))
            {
                throw new ToolControlValidationException(ConditionLocations.Tool_Importer_GetIssueBehavior_FieldIsEmpty,
                    new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
                            FieldTypes.IssueBehavior)
                    });
            }

            // Matching uses the invariant culture and ignores case, so the cell must equal the
            // localized name apart from letter case; the checks run in this order and the first
            // match wins.
            if (rawValue.Equals(EnumStrings.IssueBehavior_Consumable, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return IssueBehavior.Consumable;
            }

            if (rawValue.Equals(EnumStrings.IssueBehavior_Durable, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return IssueBehavior.Durable;
            }

            if (rawValue.Equals(EnumStrings.IssueBehavior_Kit, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return IssueBehavior.Kit;
            }

            if (rawValue.Equals(EnumStrings.IssueBehavior_ReturnableConsumable, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return IssueBehavior.ReturnableConsumable;
            }

            // Text that matches none of the four names ends here with the same error that a blank
            // field produces.
            throw new ToolControlValidationException(ConditionLocations.Tool_Importer_GetIssueBehavior_FieldIsEmpty,
                new List<ValidationError>
                {
                    new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
                        FieldTypes.IssueBehavior)
                });
        }
    }
}
