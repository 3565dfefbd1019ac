using Common;
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;
using System.Text;

namespace ToolControlSystem.Wcf
{
	/*
 * NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: 
 * WcfToolMaintenance objects get mapped to the ToolMaintenance sql table via reflection
 * so changes to the fields of this object requires recompiling 
 * ToolHandler and the ToolControlSystem projections as well as redeploying 
 * the Sql db (RuntimeDatabase)
 * 
 * NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: */

	/// <summary>
	/// The purpose of this class is to communicate information about what makes a tool due for maintenance
	/// and what changes have occurred since it's last maintenance.   
	/// </summary>
	[Serializable]
	[DataContract]
	public class WcfToolMaintenance : NotifyPropertyChangedBase, ILoggable
	{
		/// <summary>
		/// The tool plus master-maintenance pair identifies a row, and IdMatch compares on it.
		/// </summary>
		[ExcludeFromUpdateTest]
		[DataMember]
		public int ToolId { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int MasterMaintenanceId { get; set; }
		/// <summary>
		/// Computed from the local clock and not serialized, so it is null when there has been no
		/// maintenance. A date 10.9 days ago gives 10, because partial days are cut off, and a
		/// future date gives a negative number.
		/// </summary>
		[ExcludeFromUpdateTest]
		public int? DaysSinceLastMaintenance => (DateTime.Now - DateLastMaintenance)?.Days;
		[DataMember]
		public DateTime? DateLastMaintenance
		{
			get { return mDateLastMaintenance; }
			set
			{
				if (mDateLastMaintenance != value)
				{
					mDateLastMaintenance= value;
					OnPropertyChanged("DateLastMaintenance");
					// The derived property changes with the date, so bound views are also told to
					// refresh DaysSinceLastMaintenance.
					OnPropertyChanged("DaysSinceLastMaintenance");
				}
			}
		}
		[DataMember]
		public uint? Cycles
		{
			get { return mCycles; }
			set
			{
				if (mCycles != value)
				{
					mCycles = value;
					OnPropertyChanged("Cycles");
				}
			}
		}
		[DataMember]
		public uint? Uses
		{
			get { return mUses; }
			set
			{
				if (mUses != value)
				{
					mUses = value;
					OnPropertyChanged("Uses");
				}
			}
		}
		[DataMember]
		public uint? Issues
		{
			get { return mIssues; }
			set
			{
				if (mIssues != value)
				{
					mIssues = value;
					OnPropertyChanged("Issues");
				}
			}
		}
		[DataMember]
		public DateTime? DueDate
		{
			get { return mDueDate; }
			set
			{
				if (mDueDate != value)
				{
					mDueDate = value;
					OnPropertyChanged("DueDate");
				}
			}
		}
		[DataMember]
		public DateTime? WarningDate
		{
			get {  return mWarningDate; }
			set
			{
				if (mWarningDate != value)
				{
					mWarningDate = value;
					OnPropertyChanged("WarningDate");
				}
			}
		}
		

		#region Used to insure updates are ok
		/// <summary>
		/// Two maintenance records refer to the same row when both ids match; the other values are
		/// not compared. A null argument never matches.
		/// </summary>
		public bool IdMatch(WcfToolMaintenance other)
		{
			if (other == null)
				return false;
			return ToolId == other.ToolId && MasterMaintenanceId == other.MasterMaintenanceId;
		}
		#endregion

		/// <summary>
		/// Dates are logged in the short-date pattern of the current culture, and only the values
		/// that are set are logged.
		/// </summary>
		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(string.Format("{0} = {1}; ", "ToolId", ToolId));
			sb.Append(string.Format("{0} = {1}; ", "MasterMaintenanceId", MasterMaintenanceId));
			if (DateLastMaintenance.HasValue)
				sb.Append(string.Format("{0} = {1:d}; ", "DateLastMaintenance", DateLastMaintenance.Value));
			if (Cycles.HasValue)
				sb.Append(string.Format("{0} = {1}; ", "Cycles", Cycles.Value));
			if (Uses.HasValue)
				sb.Append(string.Format("{0} = {1}; ", "Uses", Uses.Value));
			if (Issues.HasValue)
				sb.Append(string.Format("{0} = {1}; ", "Issues", Issues.Value));
			if (DueDate.HasValue)
				sb.Append(string.Format("{0} = {1:d}; ", "DueDate", DueDate.Value));
			if (WarningDate.HasValue)
				sb.Append(string.Format("{0} = {1:d}; ", "WarningDate", WarningDate.Value));

			return sb.ToString();
		}  // public string LogInfo() 

		#region Fields
		private DateTime? mDateLastMaintenance;
		private uint? mCycles;
		private uint? mUses;
		private uint? mIssues;
		private DateTime? mDueDate;
		private DateTime? mWarningDate;
		#endregion
	}  // public class WcfToolMaintenance
}
