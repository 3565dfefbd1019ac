/*
 * Feeds a combo-box filter with status types read from the database and subscribes it to
 * status-type update events. Each read opens its own connection from the info's connection string,
 * and the using block disposes that connection before the result is returned.
 */
using System.Collections;
using System.Collections.Generic;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypesFilterVM : AbstractComboBoxFilterVM
	{
		/// <summary>
		/// No employee security filter is given and filterByOosEmployee is false.
		/// </summary>
		public StatusTypesFilterVM(IDisplayManagerInfo info, System.Action changed)
			: base(info: info, changed: changed, eventToSubscribeTo: info.EventManager.GetEvent<StatusTypeUpdateEvent>(), employeeSecurityFilter: null, filterByOosEmployee: false)
		{
		}

		protected override IEnumerable<IScreenObject> GetAllItems()
		{
			List<WcfStatusType> output;
			using(var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				// The list is kept in output so the connection can be disposed before it is
				// returned.
				output = new WcfStatusTypeGetter(dbConnection).GetAll();
			}
			return output;
		}

		protected override IScreenObject GetUpdatedItem(int itemId)
		{
			using(var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				// Returning from inside the using still disposes the connection.
				return new WcfStatusTypeGetter(dbConnection).GetByPrimaryKey(itemId);
			}
		}
	}
}
