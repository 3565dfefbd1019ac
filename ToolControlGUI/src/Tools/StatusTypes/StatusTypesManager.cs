/*
 * Configures the admin display manager for status types: the main editor as details control,
 * filtering by name only, refreshes on status-type update events, and no add-new or deactivate
 * actions. The condition locations passed in cover view, export, print, edit and add, plus
 * EmployeeCanSeeStatus. Both loaders read through WcfStatusTypeGetter on a connection supplied by
 * the caller.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypesManager : BaseDisplayManager
	{
		public StatusTypesManager(IDisplayManagerInfo info) : base(
			info: info,
			config: new AdminDisplayManagerConfig()
			{
				DetailsControl = new StatusTypeMainEditorVM(info),
				FilterChoices = new List<string>() { GUIStrings.Name },
				ObjectUpdateEvent = info.EventManager.GetEvent<StatusTypeUpdateEvent>(),
				SupportsAddNew = false,
				SupportsDeactivate = false
			},
			ConditionLocations.StatusTypesView,
			ConditionLocations.StatusTypesExport,
			ConditionLocations.StatusTypesPrint,
			ConditionLocations.StatusTypesEdit,
			ConditionLocations.StatusTypesAdd,
			ConditionLocations.EmployeeCanSeeStatus,
			true
			)
		{
		}

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(System.Data.Common.DbConnection dbConnection)
		{
			// No per-employee filtering is done here: every status type from GetAll is returned,
			// cast to IScreenObject.
			return new WcfStatusTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
		}

		protected override IScreenObject GetItemFromDb(System.Data.Common.DbConnection dbConnection, int itemId)
		{
			return new WcfStatusTypeGetter(dbConnection).GetByPrimaryKey(itemId);
		}
	}
}
