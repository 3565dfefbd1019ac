/*
 * Resolves each row's Units cell to a unit id, matching it against units loaded once when the
 * getter is built, and can create units that are missing. Restart must be called before
 * GetUnitsId, once per import. It finds the mapped column, resets the create-all choice and, in
 * interactive mode, shows a warning.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    internal class UnitsGetter : AbstractToolImporterGetter
    {
        private readonly List<WcfUnit> mUnits;
        private readonly bool mCanAddUnits;

        // populated in order to search for units in a specific column.
        private bool mCreateAllUnits;
        private int mColumnIndex;

        public UnitsGetter(IDisplayManagerInfo info, DbConnection dbConnection, bool createWithoutPrompts = false) : base(info, createWithoutPrompts)
        {
            mUnits = new WcfUnitGetter(dbConnection).GetAll();
            // Adding units is allowed only if the current employee has the AddPartNumber
            // permission at the root location.
            mCanAddUnits = new LocationTreeDb(dbConnection).PermissionCheck(info.CurrentEmployee.Id, ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID, Permissions.AddPartNumber);
        }

        public void Restart(NameId[] mappedColumns)
        {
            // Resetting here stops an earlier "create all" answer from carrying into a new import;
            // with prompts disabled the flag starts true.
            mCreateAllUnits = mCreateWithoutPrompts;
            mColumnIndex = FindMappedColumn((int)ToolImportMappableFields.Units, mappedColumns);
            ShowUnitsWarning();
        }

        private void ShowUnitsWarning()
        {
            // A negative column index means Units is not mapped, so no warning is shown.
            if (mColumnIndex >= 0 && !mCreateWithoutPrompts)
            {
                MessageOverlayVM.LaunchInOvelayAndWait(mInfo, GUIStrings.Warning + ": " + GUIStrings.ImportedUnitsWarning);
            }
        }

        public int? GetUnitsId(DataRow row)
        {
            // The callback sets mCreateAllUnits so later rows create missing units without asking
            // again. A new unit is built with id -1 and the cell text as its custom text, then
            // saved through UnitsGuiUpdater.
            return GetWithCreatePrompt(row, mColumnIndex, mUnits, mCreateAllUnits, GUIStrings.Units, () => { mCreateAllUnits = true; }, mCanAddUnits, item =>
            {
                var updater = new MasterTools.Units.UnitsGuiUpdater(new WcfUnit() { Id = -1, CustomText = new WcfCustomText(item) });
                updater.Execute(mInfo);
                return updater.Update;
            }, conditionLocation: ConditionLocations.NOL_PartNumAndWcAndM_UnitsParents);
        }
    }
}
