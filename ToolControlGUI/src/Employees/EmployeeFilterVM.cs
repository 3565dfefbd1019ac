/*
 * Supplies employee items to the shared combo-box filter base. It loads the full list from the
 * local database and reloads single items by id. Deactivated employees are dropped unless the
 * constructor was asked to include them. The constructor hands the base the EmployeeUpdateEvent
 * along with the include flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public class EmployeeFilterVM : AbstractComboBoxFilterVM
	{
		public EmployeeFilterVM(IDisplayManagerInfo info, Action changed, bool includeDeactivated = false)
			: base(info, changed, info.EventManager.GetEvent<EmployeeUpdateEvent>(), null, includeDeactivated)
		{
		}

		protected override IEnumerable<IScreenObject> GetAllItems()
		{
			List<WcfEmployee> employees;
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				// GetAll returns a filled list, so the connection can close at the end of the
				// using block before filtering.
				employees = new WcfEmployeeGetter(dbConnection, null, null).GetAll();
			}
			if (mIncludeDeactivated)
			{
				return employees;
			}
			return employees.Where(mt => !mt.Deactivated);
		}

		protected override IScreenObject GetUpdatedItem(int itemId)
		{
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				var employee = new WcfEmployeeGetter(dbConnection, null, null).GetByPrimaryKey(itemId);
				// employee?.Deactivated == false is false both for a missing row (null) and for a
				// deactivated one, so either case returns null unless deactivated items are
				// included.
				if (mIncludeDeactivated || employee?.Deactivated == false)
				{
					return employee;
				}
				return null;
			}
		}
	}
}
