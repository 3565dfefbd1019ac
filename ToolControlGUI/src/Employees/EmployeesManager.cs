/*
 * Admin screen manager for the employee list. It configures the shared display manager with the
 * employee editor and three filter choices: name, customer id and badge scan. It also passes the
 * employee update event and narrows the list to employees visible to the signed-in employee.
 * Visibility is decided per home location by a permission check, both for the full load and for
 * single reloads. Choosing the badge filter opens a scan prompt instead of text filtering. A
 * scanned badge selects the matching listed employee, and the filter then returns to Name.
 * Location updates reload the selected employee when its home location changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public class EmployeesManager : BaseDisplayManager
	{

		public EmployeesManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
		{
			DetailsControl = new EmployeeMainEditorVM(info),
			FilterChoices = new List<string> { GUIStrings.Name, GUIStrings.CustomerId, GUIStrings.BadgeSearch },
			ObjectUpdateEvent = info.EventManager.GetEvent<EmployeeUpdateEvent>(),
			AddPermission = Permissions.Employees
		}, ConditionLocations.Employee_AddNewExecute, ConditionLocations.Employee_ScanBadgeReceived, ConditionLocations.Employee_LaunchImport,
		ConditionLocations.EmployeeRefreshScreenObject, ConditionLocations.EmployeeDeleteItem, ConditionLocations.Employees_ShowDeactivatedChanged, true)
		{
			// Set after the base constructor has run, on the view it provides.
			ScreenObjectCollectionView.Filter = EmployeeListViewFilter;
			// Runs on a background thread and is kept alive by the event, so Dispose unsubscribes.
			info.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.BackgroundThread, true);
		}

		private void OnLocationUpdated(int locationId)
		{
			var employee = SelectedScreenObject as WcfEmployee;
			// Only the currently selected employee is refreshed; other listed employees at that
			// location are not.
			if (employee != null && employee.HomeLocationId == locationId)
			{
				Log.Write("Employee home location updated, triggering update");
				OnItemUpdated(employee.Id);
			}
		}

		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
			base.Dispose();
		}

		private bool EmployeeListViewFilter(object item)
		{
			var employee = item as WcfEmployee;
			// Only one state shows at a time: with ShowDeactivated true, only deactivated
			// employees pass, not all of them.
			if (employee == null || employee.Deactivated != ShowDeactivated)
			{
				return false;
			}
			if (mMultiFilter?.IsActive == true)
			{
				// Name matches DisplayName. CustomerId matches only non-empty ids. Any other
				// selected choice rejects every employee while the filter is active.
				if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Name))
				{
					return mMultiFilter.IsMatch(employee.DisplayName);
				}
				return mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.CustomerId)
					&& !string.IsNullOrEmpty(employee.CustomerId) && mMultiFilter.IsMatch(employee.CustomerId);
			}
			return true;
		}

		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
		{
			return GetAllEmployeesVisibleToCurrentEmployee(mInfo).Cast<IScreenObject>().ToList();
		}

		public static List<WcfEmployee> GetAllEmployeesVisibleToCurrentEmployee(IDisplayManagerInfo info)
		{
			var result = new List<WcfEmployee>();
			// if the current location is null, exit - we are logged out and do not need to update
			if (info.CurrentLocation != null)
			{
				using (var connection = DalFactory.GetDbConnection(info.DbConnectionString))
				{
					connection.Open();
					var empDb = new EmployeeDb(connection, false);
					var locDb = new LocationTreeDb(connection);
					// Grouping by home location runs the permission check once per location rather
					// than per employee, e.g. 200 employees over 3 home locations cost 3 checks.
					foreach (var empGroup in empDb.GetEmployeesForLocation(info.CurrentLocation.Id).GroupBy(x => x.HomeLocationId))
					{
						// Employees whose home location fails the check for the current employee
						// are dropped as a group.
						if (locDb.PermissionCheck(info.CurrentEmployee.Id, empGroup.Key, Permissions.NotAllowed))
						{
							foreach (var employee in empGroup)
							{
								result.Add(employee);
							}
						}
					}
				}
			}

			return result;
		}

		protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
		{
			var empDb = new EmployeeDb(dbConnection, false);
			var employee = empDb.GetById(itemId);
			var locDb = new LocationTreeDb(dbConnection);
			// A single reload applies the same home-location check, then re-reads the employee
			// through the current-location query. It gives null when logged out, when the row is
			// missing, or when the check fails.
			if (mInfo.CurrentEmployee != null && mInfo.CurrentLocation != null && employee != null &&
				locDb.PermissionCheck(mInfo.CurrentEmployee.Id, employee.HomeLocationId, Permissions.NotAllowed))
			{
				return empDb.GetEmployeeForLocation(employee.Id, mInfo.CurrentLocation.Id);
			}
			return null;
		}

		protected override void FilterChoiceIndexChanged(int newIndex)
		{
			// The badge choice is found by its localized text, matching how the choices were
			// configured.
			var badgeIndex = FilterDropDownChoices.IndexOf(GUIStrings.BadgeSearch);
			if (newIndex == badgeIndex)
			{
				// The scan result is handled in OnBadgeScanReceived. Text and selection are
				// cleared here so no stale text filter remains.
				new UserScanRequestVM(GUIStrings.ScanBadge, OnBadgeScanReceived, mInfo).Launch();
				FilterText = string.Empty;
				SelectedScreenObject = null;
			}
			else
			{
				base.FilterChoiceIndexChanged(newIndex);
			}
		}

		private void OnBadgeScanReceived(string badge)
		{
			// A null badge skips the lookup but still resets the filter choice below.
			if (badge != null)
			{
				Log.Write("Received badge scan: " + badge);
				int? empId;
				using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					connection.Open();
					empId = new EmployeeDb(connection, false).GetByBadge(badge)?.Id;
				}
				if (empId != null)
				{
					// Selection comes from the loaded list, so a badge whose employee is not
					// listed leaves the selection null without the no-match message.
					SelectedScreenObject = CollectionItems.FirstOrDefault(item => item.Id == empId.Value);
				}
				else
				{
					SelectedScreenObject = null;
					new MessageOverlayVM(GUIStrings.SearchNoMatch, mInfo).Launch();
				}
			}
			// Always returns the filter to Name, whether or not a badge arrived.
			SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(GUIStrings.Name);
		}

		protected override bool CanExecuteImport()
		{
			// Import needs the same permission as adding new employees, plus GUI-type support.
			return CanExecuteNew() && mInfo.GuiType.SupportsEmployeeSpreadsheetImport();
		}

		protected override void ExecuteImport()
		{
			// The importer is not kept: its constructor launches the dialog, and the current
			// location becomes every imported employee's home location.
			new EmployeeImporter(mInfo, mInfo.CurrentLocation.Id);
		}

	}
}
