/*
 * Loads dashboard widget layouts, one set for the current employee and one for the root location,
 * and tells GUI code which layout to show or edit. The public Refresh fetches raw records from the
 * database, from a service, or from nowhere, according to the option fixed at construction. The
 * private Refresh keeps the first record of each customization type and clears the parsed caches.
 * The private properties then parse each record's JSON on first read and fall back to this GUI
 * type's defaults when a record is missing, unreadable or fails validation. A
 * CustomizationUpdateEvent triggers another Refresh on a background thread until Dispose
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Newtonsoft.Json;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Employees;
using ToolControlGUI.ServiceInterface;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.Shared
{
	public class CustomizationManager
		: IDisposable
	{
		/// <summary>
		/// Picks where the public Refresh gets its records. With DefaultsOnly no records are ever
		/// loaded, so every dashboard shows its defaults.
		/// </summary>
		public enum RefreshOptions
		{
			DefaultsOnly = 0,
			Database,
			Service
		}

		#region Member Variables
		private readonly RefreshOptions mRefreshOption;
		/// <summary>
		/// Each dashboard pairs a raw record (Serialized) with a parsed list (Custom) that is built
		/// from it on demand. A null list means it still has to be built from a raw record that may
		/// itself be null.
		/// </summary>
		private List<CustomDashboardWidget> mEmployeeAdminDashboardCustom;
		private WcfCustomization mEmployeeAdminDashboardSerialized;
		private List<CustomDashboardWidget> mGlobalAdminDashboardCustom;
		private WcfCustomization mGlobalAdminDashboardSerialized;
		private List<CustomDashboardWidget> mEmployeeToolCribDashboardCustom;
		private WcfCustomization mEmployeeToolCribDashboardSerialized;
		private List<CustomDashboardWidget> mGlobalToolCribDashboardCustom;
		private WcfCustomization mGlobalToolCribDashboardSerialized;
		private List<CustomDashboardWidget> mGlobalPortalDashboardCustom;
		private WcfCustomization mGlobalPortalDashboardSerialized;
		private readonly IDisplayManagerInfo mInfo;
		#endregion

		/// <summary>
		/// Parses on the first read after each Refresh and returns the same list instance after
		/// that. The four properties below follow the same pattern.
		/// </summary>
		private List<CustomDashboardWidget> EmployeeAdminDashboardCustom
		{
			get
			{
				if(mEmployeeAdminDashboardCustom == null)
				{
					mEmployeeAdminDashboardCustom = GetCustomizedDashboard(mEmployeeAdminDashboardSerialized);
				}
				return mEmployeeAdminDashboardCustom;
			}
		}

		private List<CustomDashboardWidget> GlobalAdminDashboardCustom
		{
			get
			{
				if(mGlobalAdminDashboardCustom == null)
				{
					mGlobalAdminDashboardCustom = GetCustomizedDashboard(mGlobalAdminDashboardSerialized);
				}
				return mGlobalAdminDashboardCustom;
			}
		}

		private List<CustomDashboardWidget> EmployeeToolCribDashboardCustom
		{
			get
			{
				if(mEmployeeToolCribDashboardCustom == null)
				{
					mEmployeeToolCribDashboardCustom = GetCustomizedDashboard(mEmployeeToolCribDashboardSerialized);
				}
				return mEmployeeToolCribDashboardCustom;
			}
		}

		private List<CustomDashboardWidget> GlobalToolCribDashboardCustom
		{
			get
			{
				if(mGlobalToolCribDashboardCustom == null)
				{
					mGlobalToolCribDashboardCustom = GetCustomizedDashboard(mGlobalToolCribDashboardSerialized);
				}
				return mGlobalToolCribDashboardCustom;
			}
		}

		private List<CustomDashboardWidget> GlobalPortalDashboardCustom
		{
			get
			{
				if(mGlobalPortalDashboardCustom == null)
				{
					mGlobalPortalDashboardCustom = GetCustomizedDashboard(mGlobalPortalDashboardSerialized);
				}
				return mGlobalPortalDashboardCustom;
			}
		}

		#region Constructor
		/// <summary>
		/// With Service, or with Database but no connection string, construction only stores nulls.
		/// Defaults then show until a later public Refresh, such as one from an update event, loads
		/// records.
		/// </summary>
		public CustomizationManager(IDisplayManagerInfo info, RefreshOptions refreshStyle = RefreshOptions.DefaultsOnly)
		{
			mInfo = info;
			mRefreshOption = refreshStyle;
			if(refreshStyle == RefreshOptions.Database && info.DbConnectionString != null)
			{
				Refresh();
			}
			else
			{
				Refresh(null, null);
			}

			// Runs the handler on a background thread. The final true keeps a strong reference to
			// it, so this manager stays subscribed, and alive, until Dispose.
			mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Subscribe(OnCustomizationUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
		}

		public void Dispose()
		{
			mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Unsubscribe(OnCustomizationUpdated);
		}
		#endregion

		#region Actions

		/// <summary>
		/// The connection is open only for the two queries. Any exception reaches the public
		/// Refresh, which falls back to defaults.
		/// </summary>
		private void RefreshFromDatabase()
		{
			List<WcfCustomization> employeeCustomsList;
			List<WcfCustomization> locationCustomsList;

			using(DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				var getter = new WcfCustomizationGetter(dbConnection);
				employeeCustomsList = getter.FilterByDefaultForEmployeeId(mInfo.CurrentEmployee.Id);
				locationCustomsList = getter.FilterByDefaultForLocationId(EventLog.ROOT_LOCATION_ID);
			}

			Refresh(employeeCustomsList, locationCustomsList);
		}

		private void RefreshFromService()
		{
			DbSyncer dbSyncer = new DbSyncer(mInfo);

			// A locked employee gets an empty list without a service call. Both employee records
			// then end up null, and GetEffectiveDisplayDashboardWidgets shows the global layouts.
			var employeeCustomsList = mInfo.CurrentEmployee.Id == EmployeeDefaults.EmployeeLocked.Id
				? new List<WcfCustomization>(0)
				: dbSyncer.StreamCustomizations(employeeId: mInfo.CurrentEmployee.Id);
			var locationCustomsList = dbSyncer.StreamCustomizations(locationId: EventLog.ROOT_LOCATION_ID);

			Refresh(employeeCustomsList, locationCustomsList);
		}

		private void OnCustomizationUpdated(int customizationId)
		{
			// The id is only logged; every update reloads all records, whatever its value.
			Log.Write($"Customization ID {customizationId} updated ... refreshing");
			Refresh();
		}
		#endregion

		public void Refresh()
		{
			// Serialises refreshes from the background event thread and from callers, so only one
			// pair of lists is applied at a time.
			lock(mRefreshLock)
			{
				try
				{
					switch(mRefreshOption)
					{
					case RefreshOptions.DefaultsOnly:
						Refresh(null, null);
						break;

					case RefreshOptions.Database:
						RefreshFromDatabase();
						break;

					case RefreshOptions.Service:
						RefreshFromService();
						break;
					}
				}
				catch(Exception e)
				{
					// A failure in any source leaves every raw record null, so all dashboards fall
					// back to defaults instead of keeping the old data.
					Log.Write(e);
					Refresh(null, null);
				}
				// Published even after a failure, but only from this public Refresh, so a
				// construction that loads nothing raises no event.
				mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Publish(null);
			}
		}

		private readonly object mRefreshLock = new object();

		/// <summary>
		/// Employee records are searched only for the admin and tool-crib types, so portal layouts
		/// come only from the location list. When a list holds several records of one type, the
		/// first one wins.
		/// </summary>
		private void Refresh(List<WcfCustomization> employeeCustomsList, List<WcfCustomization> locationCustomsList)
		{
			// The only way we end up here from the direct database call is if both customization lists exist
			mEmployeeAdminDashboardSerialized = employeeCustomsList == null
				? null
				: employeeCustomsList.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.AdminDashboard);
			mEmployeeToolCribDashboardSerialized = employeeCustomsList == null
				? null
				: employeeCustomsList.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.ToolCribDashboard);

			mGlobalAdminDashboardSerialized = locationCustomsList == null
				? null
				: locationCustomsList.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.AdminDashboard);
			mGlobalToolCribDashboardSerialized = locationCustomsList == null
				? null
				: locationCustomsList.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.ToolCribDashboard);
			mGlobalPortalDashboardSerialized = locationCustomsList == null
				? null
				: locationCustomsList.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.PortalDashboard);

			// Dropping the parsed lists makes the next property read parse the new raw records.
			mEmployeeAdminDashboardCustom = null;
			mGlobalAdminDashboardCustom = null;
			mEmployeeToolCribDashboardCustom = null;
			mGlobalToolCribDashboardCustom = null;
			mGlobalPortalDashboardCustom = null;
		}

		// To be used by non-GUI classes who need the deserialized version of these widgets
		public List<CustomDashboardWidget> GetCustomizedDashboard(WcfCustomization custom)
		{
			// Fallbacks use this manager's GUI type, not the record's type. A bad portal record
			// read by an admin client therefore yields the admin defaults.
			if(custom != null)
			{
				try
				{
					List<CustomDashboardWidget> dashboardWidgetsList = JsonConvert.DeserializeObject<List<CustomDashboardWidget>>(custom.SerializedData);
					List<ValidationError> errors = CustomDashboardWidget.Validate(dashboardWidgetsList, custom.CustomizationType);
					// Any validation error rejects the whole list, not just the failing widgets.
					// The errors are logged one per line.
					if(errors.Count > 0)
					{
						Log.Write(string.Join("\n", errors.Select(e => e.LogInfo())));
						return DefaultDashboardWidgets(mInfo.GuiType);
					}
					return dashboardWidgetsList;
				}
				catch(Exception e)
				{
					// A JSON or validation exception is logged, and execution falls through to the
					// defaults below.
					Log.Write(e);
				}
			}
			return DefaultDashboardWidgets(mInfo.GuiType);
		}

		/// <summary>
		/// Returns the cached list itself, so the caller's edits show in later reads until the next
		/// Refresh. Portal ignores the flag, and Device and ToolKiosk throw NotSupportedException.
		/// </summary>
		public List<CustomDashboardWidget> GetDashboardCustomizationTarget(GuiTypes guiType, bool isForCurrentEmployee)
		{
			switch(guiType)
			{
			case GuiTypes.AdminClient:
				return isForCurrentEmployee ? EmployeeAdminDashboardCustom : GlobalAdminDashboardCustom;

			case GuiTypes.ToolCrib:
				return isForCurrentEmployee ? EmployeeToolCribDashboardCustom : GlobalToolCribDashboardCustom;

			case GuiTypes.Portal:
				return GlobalPortalDashboardCustom;

			case GuiTypes.Device:
			case GuiTypes.ToolKiosk:
				throw new NotSupportedException(guiType.ToString());

			default:
				throw new NotImplementedException(guiType.ToString());
			}
		}

		public static string SerializeCustomDashboard(List<CustomDashboardWidget> dashboardWidgets)
		{
			return JsonConvert.SerializeObject(dashboardWidgets);
		}

		/// <summary>
		/// Each call returns a new list, so callers may change it. The arguments after the widget
		/// type are grid positions and sizes. For example, the admin and tool-crib defaults sit in
		/// the row y=4, each 4 high.
		/// </summary>
		public static List<CustomDashboardWidget> DefaultDashboardWidgets(GuiTypes guiType)
		{
			switch(guiType)
			{
			case GuiTypes.Portal:
				// Read as x, y, width, height, as in the summary, the two lower widgets sit at
				// y=12, directly under RecentEvents. Together they span its width of 8: from 0 to
				// 3, then from 3 to 3+5=8.
				return new List<CustomDashboardWidget>
					   {
						   new CustomDashboardWidget(DashboardWidgetTypes.RecentEvents, 0, 0, 8, 12),
						   new CustomDashboardWidget(DashboardWidgetTypes.WorkLocationStatusList, 0, 12, 3, 4),
						   new CustomDashboardWidget(DashboardWidgetTypes.DeviceStatusList, 3, 12, 5, 4)
					   };

			case GuiTypes.AdminClient:
			case GuiTypes.ToolCrib:
				return new List<CustomDashboardWidget>
					   {
						   new CustomDashboardWidget(DashboardWidgetTypes.WorkLocationStatusList, 0, 4, 3, 4),
						   new CustomDashboardWidget(DashboardWidgetTypes.DeviceStatusList, 9, 4, 7, 4)
					   };

			case GuiTypes.Device:
			case GuiTypes.ToolKiosk:
				// These types get an empty layout here, while GetDashboardCustomizationTarget
				// throws for them.
				return new List<CustomDashboardWidget>();

			default:
				// Also reached from GetCustomizedDashboard, so a manager with an unhandled GUI
				// type throws there as well.
				throw new NotImplementedException(guiType.ToString());
			}
		}

		/// <summary>
		/// True exactly for the types whose employee records the private Refresh looks up.
		/// </summary>
		public static bool SupportsEmployeeCustomization(GuiTypes guiType)
		{
			switch(guiType)
			{
			case GuiTypes.AdminClient:
			case GuiTypes.ToolCrib:
				return true;

			case GuiTypes.Portal:
				return false;

			case GuiTypes.Device:
			case GuiTypes.ToolKiosk:
				return false;

			default:
				throw new NotImplementedException(guiType.ToString());
			}
		}

		/// <summary>
		/// Returns the raw record, or null when none is stored. Unlike
		/// GetDashboardCustomizationTarget, Portal with the employee flag and Device or ToolKiosk
		/// return null instead of throwing.
		/// </summary>
		public WcfCustomization GetTargetSerializedDashboard(GuiTypes guiType, bool isEmployeeCustom)
		{
			switch(guiType)
			{
			case GuiTypes.AdminClient:
				return isEmployeeCustom ? mEmployeeAdminDashboardSerialized : mGlobalAdminDashboardSerialized;

			case GuiTypes.ToolCrib:
				return isEmployeeCustom ? mEmployeeToolCribDashboardSerialized : mGlobalToolCribDashboardSerialized;

			case GuiTypes.Portal:
				return isEmployeeCustom ? null : mGlobalPortalDashboardSerialized;

			case GuiTypes.Device:
			case GuiTypes.ToolKiosk:
				return null;

			default:
				throw new NotImplementedException(guiType.ToString());
			}
		}

		public List<CustomDashboardWidget> GetEffectiveDisplayDashboardWidgets(GuiTypes guiType)
		{
			switch(guiType)
			{
			case GuiTypes.AdminClient:
				// The choice tests the raw record, not the parsed list. An employee record that
				// fails to parse therefore shows the defaults rather than the global layout.
				return mEmployeeAdminDashboardSerialized != null ? EmployeeAdminDashboardCustom : GlobalAdminDashboardCustom;

			case GuiTypes.ToolCrib:
				return mEmployeeToolCribDashboardSerialized != null ? EmployeeToolCribDashboardCustom : GlobalToolCribDashboardCustom;

			case GuiTypes.Portal:
				return GlobalPortalDashboardCustom;

			case GuiTypes.Device:
			case GuiTypes.ToolKiosk:
				// Not currently implemented
				return null;

			default:
				throw new NotImplementedException(guiType.ToString());
			}
		}
	}
}
