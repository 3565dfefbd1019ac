/*
 * Filters tool displays to those issued to chosen employees. The constructor can preselect one
 * employee by id, looking them up in the database and applying them only if found. The modify
 * command loads the employees who currently have issued tools, marks those already selected, sorts
 * them by display name and opens a multi-select dialog. Both paths end in
 * OnEmployeesSelectedCallback, which stores the chosen ids and adds or removes FilterDelegate with
 * the filter manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayIssuedEmployeeFilter : AbstractFilterCandidate
    {
        #region Fields

        private readonly IDisplayManagerInfo mInfo;

        private List<int> mEmployeeIds = new List<int>();

        #endregion

        #region Constructor

        public ToolDisplayIssuedEmployeeFilter(IFilterManager boss, IDisplayManagerInfo info, int? initialEmployeeId) : base(boss, info, FilterKeys.IssuedEmployee, GUIStrings.Employee, Brushes.White, @"Employee_Image")
        {
            mInfo = info;
            if (initialEmployeeId != null)
            {
                WcfEmployee employee;
                using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbCon.Open();

                    employee = new EmployeeDb(dbCon).GetById(initialEmployeeId.Value);
                }
                // An id with no matching employee leaves the filter inactive without an error.
                if (employee != null)
                {
                    OnEmployeesSelectedCallback(new List<IScreenObject> { employee });
                }
            }
        }

        #endregion

        #region Overrides

        protected override void ModifyCommandExecute()
        {
            List<WcfEmployee> issuedEmployees;
            using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();
                
                issuedEmployees = new EmployeeDb(dbCon).GetEmployeesWithIssuedTools();
            }
            // Checked state comes from mEmployeeIds, so the dialog reopens showing the current
            // selection; choices come back through OnEmployeesSelectedCallback.
            new MultiItemSelectVM(mInfo, $"{GUIStrings.FilterBy} {GUIStrings.IssuedUsers}", issuedEmployees.Select(e => new SelectableScreenObject(e, mEmployeeIds.Contains(e.Id))).OrderBy(e => e.DisplayName), OnEmployeesSelectedCallback, false, true, false, 3, 2, true, null, HorizontalAlignment.Center, VerticalAlignment.Center).Launch();
        }

        protected override void ClearCommandExecute()
        {
            mEmployeeIds.Clear();
            base.ClearCommandExecute();
        }

        #endregion

        #region Private Methods

        private void OnEmployeesSelectedCallback(List<IScreenObject> selectedItems)
        {
            // A null or empty selection clears the ids and deactivates the filter; otherwise the
            // new selection replaces the stored ids wholesale.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                mEmployeeIds.Clear();
                IsActive = false;
            }
            else
            {
                IsActive = true;
                mEmployeeIds = selectedItems.Select(t => t.Id).ToList();
            }
            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        protected override bool FilterDelegate(object item)
        {
            var tool = item as ToolDisplay;
            // Non-ToolDisplay items are rejected; a tool passes when it is issued to at least one
            // selected employee.
            return tool != null && mEmployeeIds.Any(e => tool.IsIssuedForEmployee(e));
        }
        #endregion
    }
}
