using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Globalization;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Reports;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.ChangeLogging;


namespace ToolControlGUI.Reports
{
	/// <summary>
	/// Display manager for the report list, which holds the built-in report types plus saved
	/// reports that are private to the current employee or shared to all.
	/// </summary>
	public class ReportsManager: BaseDisplayManager
	{
		public ReportsManager( IDisplayManagerInfo info ): 
		  base( info, new AdminDisplayManagerConfig()
		{
			DetailsControl = new ReportsVM( info ),
			SupportsDeactivate = false, // there is nothing to deactivate
			SupportsAddNew = false, // all reports are added separately
			ObjectUpdateEvent = info.EventManager.GetEvent<ReportUpdateEvent>(),
		}, ConditionLocations.ReportDetails1_Populate, ConditionLocations.ReportDetails3_Add, ConditionLocations.ReportDetails4_Update, ConditionLocations.ReportDetails2_Find, ConditionLocations.ReportDetails5_Delete, ConditionLocations.ScrHotLinkReportList, true ) // allow empty fields but they might not be in the database
		{
		}

		/// <summary>
		/// Rebuilt on each call so the list reflects the latest saved and shared reports.
		/// </summary>
		protected override List<IScreenObject> GetAllVisibleToCurrentEmployee( DbConnection dbConnection )
		{
			var allReports = new List<ReportSelection>();
			var reportTypeConverter = TypeDescriptor.GetConverter( typeof( ReportTypes ) );
			// Each built-in report uses its enum value as its Id, so saved report keys must not
			// fall on those values or they would be treated as built-in.
			foreach ( ReportTypes reportType in Enum.GetValues( typeof( ReportTypes ) ) ) // load up everything so the most recent changes are reflected in the list
			{
				// Only this version's kinds, which have a report and a permission; the enum also
				// holds other versions' kinds and the tool states tab's.
				if ( reportType is not ( ReportTypes.AccessSummary or ReportTypes.DeviceAccess or ReportTypes.EventHistory or ReportTypes.ToolsIssued
					or ReportTypes.ToolInventory or ReportTypes.MasterToolInventory or ReportTypes.ToolStatus or ReportTypes.ToolUsage or ReportTypes.DeviceMaintenance
					or ReportTypes.ToolMaintenance or ReportTypes.ToolQuantityMonitorReOrder or ReportTypes.ToolQuantityMonitorRestock or ReportTypes.ToolsInProcess ) )
				{
					continue;
				}
				// The display name comes from the enum's type converter in the current UI culture;
				// built-in entries carry no description, owner or data.
				allReports.Add( new ReportSelection( (int)reportType, reportType, reportTypeConverter.ConvertToString( null, CultureInfo.CurrentUICulture, reportType ), null, null, null ) );
			}
			var wcfReports = new WcfReportGetter( dbConnection );
			// returnAll is passed so that shared reports (null owner) are included alongside the
			// employee's own.
			allReports.AddRange( wcfReports.FilterByOwnerId( mInfo.CurrentEmployee.Id, returnAll: true ).Select( x => new ReportSelection( x.Id, x.ReportType, x.Name, x.Description, x.Owner, x.Data ) ) );
			return allReports.Cast<IScreenObject>().ToList();
		}

		// used for updates
		protected override IScreenObject GetItemFromDb( DbConnection dbConnection, int itemId )
		{
			// Shares the lock with GetUpdateCallback so a refetch does not interleave with a save
			// in progress.
			lock ( mReportUpdateLock )
			{
				// The passed connection is disposed here, so callers must not reuse it after this
				// call.
				using ( dbConnection )
				{
					var getter = new WcfReportGetter( dbConnection );
					var report = getter.GetByPrimaryKey( itemId );
					// Returns null when the report no longer exists, for example after a delete.
					return report != null ? new ReportSelection( report.Id, report.ReportType, report.Name, report.Description, report.Owner, report.Data ) : null;
				}
			}
		}

		private object mReportUpdateLock = new object();

		public override void GetUpdateCallback( IGuiUpdaterManager update )
		{
			update.ValidateUpdate( mInfo );
			lock ( mReportUpdateLock )
			{
				// Cleared before sending so a successful save leaves the screen unchanged;
				// restored on failure so the user's edits are not lost.
				IsChanged = false;
				try
				{
					SendUpdateToService( update );
				}
				catch ( Exception )
				{
					IsChanged = true;
					throw;
				}
				// After saving a new report, the selection is cleared so the screen returns to the
				// new-item state rather than editing the saved one.
				if ( ( DetailsControl as ReportsVM ).IsNewReport )
				{
					ItemIsNew = true;
					SelectedScreenObject = null;
				}
			}
			// The -1 is passed as given; logging uses the current UTC time.
			var logInfo = new LogInfo( mInfo.DbConnectionString, -1, DateTime.UtcNow );
			update.ManageUpdate( logInfo, mInfo.EventManager, false );
		}

		public override bool SaveChanges()
		{
			// Returns false whatever base.SaveChanges reports.
			base.SaveChanges();
			return false;
		}
	}


	public class ReportSelection: ToolControlSystem.Interfaces.IScreenObject, I_IdObject, IHotLinkListProvider
	{
		public ReportSelection( int id, ReportTypes reportType, string name, string description, int? owner, string data )
		{
			Id = id;
			ReportType = reportType;
			Name = name;
			Description = description;
			Owner = owner;
			Data = data;
			// A report counts as built-in only when its Id matches a defined ReportTypes value.
			IsBuiltInReport = Enum.IsDefined( typeof( ReportTypes ), Id );
			if ( IsBuiltInReport )
			{
				DisplayName = Name;
			}
			else if ( Owner == null )
			{
				// Shared reports (no owner) get a group marker; private ones get a single-person
				// marker. Name itself stays unmarked.
				DisplayName = Name + " 👥";
			}
			else
			{
				DisplayName = Name + " 👤";
			}
		}

		/// <summary>
		/// This is the primary key for the report.
		/// This is an int as we need to avoid conficts with the enum - so we are using a primary key from db
		/// </summary>
		public int Id { get; }
		/// <summary>
		/// Report type (enum)
		/// </summary>
		public ReportTypes ReportType { get; }
		/// <summary>
		/// Immutable internal name of report.
		/// </summary>
		public string Name { get; }
		/// <summary>
		/// Display name shown to user.
		/// </summary>
		public string DisplayName { get; }
		public string Description { get; }
		/// <summary>
		/// ID of employee who created this report definition.
		/// If set to null, then the report is shared to all.
		/// </summary>
		public int? Owner { get; }
		/// <summary>
		/// Additional data - used for serialization
		/// </summary>
		public string Data { get; }
		/// <summary>
		/// Is it built in to the system?
		/// </summary>
		public bool IsBuiltInReport { get; }

		#region IHotLinkListProvider
		public List<HotLinkOption> GetHotLinkOptions( bool isSingleSelection )
		{
			return new List<HotLinkOption>();
		}
		#endregion
	}
}
