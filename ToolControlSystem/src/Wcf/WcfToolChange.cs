/*
 * Defines the data-contract wrappers that carry tool changes and grouped tool details.
 * WcfToolChangeUpdate bundles an Id with optional parts of one change: a tool snapshot, a quantity
 * change, a new pocket id, issue, status, maintenance, kit, event-log and new-master information.
 * Its constructor replaces null status, maintenance and event-log arrays with empty ones. The
 * display classes group a tool or an issued tool with its related records. WcfIssuedToolDisplay
 * and WcfToolDisplay build their log text as compact JSON through Newtonsoft.Json, and
 * WcfToolDisplay nests the issued tool's JSON object inside its own.
 */
using System;
using Common;
using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using System.Runtime.Serialization;
using System.Text;
using System.Linq;
using System.Collections.Concurrent;


namespace ToolControlSystem.Wcf
{
	/*	The purpose of this file is to group together ancillary classes for WcfTool, like
	 *	WcfToolDisplay, WcfToolChangeUpdate, WcfToolMaintenanceDisplay,
	 *	WcfToolStatusDisplay and WcfIssuedToolDisplay
	 */

	[Serializable]
	[DataContract]
	public class WcfToolChangeUpdate : ILoggable
	{
		/// <summary>
		/// Used to identify which thread originated this change/Maintenance/status
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// May be null; LogInfo then skips it and writes only the parts that are present.
		/// </summary>
		[DataMember]
		public WcfTool ToolChange { get; set; }
		/// <summary>
		/// No constructor parameter sets this, so it stays null unless assigned afterwards or
		/// filled by deserialization.
		/// </summary>
		[DataMember]
		public decimal? QuantityChange { get; set; }
		/// <summary>
		/// Set from the constructor's newPocketId; LogInfo omits it when null.
		/// </summary>
		[DataMember]
		public int? PocketIdUpdate { get; set; }
		[DataMember]
		public WcfIssuedToolUpdate IssuedToolChange { get; set; }
		[DataMember]
		public WcfToolStatusUpdate[] ToolStatusChanges { get; set; }
		[DataMember]
		public WcfToolMaintenance[] ToolMaintenanceChanges {get; set; }
		/// <summary>
		/// Unlike the status, maintenance and event-log arrays, a null kitTools is stored as given,
		/// so this can be null even on a freshly constructed instance.
		/// </summary>
		[DataMember]
		public WcfToolsParentChild[] KitTools { get; set; }
		[DataMember]
		public WcfEventLog[] IncludedEventLogs { get; set; }
		[DataMember]
		public WcfNewToolMasterInfo NewToolMasterInfo { get; set; }

		/// <summary>
		/// Appends the tool and each maintenance and status entry after the Id with no label, so
		/// their fields run on in one string. Event logs are reported only by count: two entries
		/// give 'IncludedEventLogs: 2'.
		/// </summary>
		public string LogInfo()
		{
			StringBuilder info = new StringBuilder();
			info.Append(string.Format("{0} = {1}; ", "Id", Id));
			if (ToolChange != null)
				info.Append(ToolChange.LogInfo());
			// These two calls skip null arrays. The constructor normalises them, but a
			// deserialized instance, or one whose setter was given null, can hold null.
			ToolMaintenanceChanges?.ToList().ForEach(m => info.Append(m.LogInfo()));
			ToolStatusChanges?.ToList().ForEach(s => info.Append(s.LogInfo()));
			if (IssuedToolChange != null)
				info.Append("IssuedToolChange: " + IssuedToolChange.LogInfo() + "; ");
			if (QuantityChange.HasValue)
				info.Append(string.Format("{0}: {1}; ", "QuantityChange", QuantityChange));
			if (PocketIdUpdate.HasValue)
				info.Append(string.Format("{0}: {1}; ", "PocketIdUpdate", PocketIdUpdate));
			if (NewToolMasterInfo != null)
				info.Append("NewToolMasterInfo: " + NewToolMasterInfo.LogInfo());
			// Entries are comma-joined; an empty array yields just 'KitTools: '.
			if (KitTools != null)
				info.Append("KitTools: " + string.Join(",", KitTools.Select(kt => kt.LogInfo())));
			if (IncludedEventLogs != null)
				info.Append(string.Format("{0}: {1}", "IncludedEventLogs", IncludedEventLogs.Length));
			return info.ToString();
		}

		/// <summary>
		/// Three arrays are normalised to empty so code can iterate them without null checks; the
		/// tool, issued tool, new master info, kit tools and pocket id are stored as passed,
		/// possibly null.
		/// </summary>
		public WcfToolChangeUpdate(
			int id,
			WcfTool tool = null,
			WcfIssuedToolUpdate issuedTool = null,
			WcfToolStatusUpdate[] toolStatuses=null,
			WcfToolMaintenance[] toolMaintenances=null,
			WcfNewToolMasterInfo newToolMasterInfo = null,
			WcfEventLog[] extraEventLogs = null,
			WcfToolsParentChild[] kitTools = null,
			int? newPocketId = null
			)
		{
			Id = id;
			ToolChange = tool;
			IssuedToolChange = issuedTool;
			ToolStatusChanges = toolStatuses ?? new WcfToolStatusUpdate[] { };
			ToolMaintenanceChanges = toolMaintenances ?? new WcfToolMaintenance[] { };
			IncludedEventLogs = extraEventLogs ?? new WcfEventLog[] { };
			NewToolMasterInfo = newToolMasterInfo;
			KitTools = kitTools;
			PocketIdUpdate = newPocketId;
		}

	}  // public class WcfToolChangeUpdate

	/// <summary>
	/// Groups an issued tool with its employee, location and sub-location; any part may be null.
	/// </summary>
	[Serializable]
	[DataContract]
	public class WcfIssuedToolDisplay : ILoggable
	{
		[DataMember]
		public WcfIssuedTool IssuedTool { get; set; }
		[DataMember]
		public WcfEmployee Employee { get; set; }
		[DataMember]
		public WcfLocation Location { get; set; }
		[DataMember]
		public WcfLocationGeneric SubLocation { get; set; }

		/// <summary>
		/// Renders the JSON object on one line; absent parts stay as keys with null values.
		/// </summary>
		public string LogInfo() => LogInfo_JObject().ToString(Newtonsoft.Json.Formatting.None);

		public Newtonsoft.Json.Linq.JObject LogInfo_JObject() =>
			new Newtonsoft.Json.Linq.JObject()
			{
				["IssuedTool"] = IssuedTool?.LogInfo(),
				["Employee"] = Employee?.LogInfo(),
				["Location"] = Location?.LogInfo(),
				["SubLocation"] = SubLocation?.LogInfo()
			};
	}  // public class WcfIssuedToolDisplay

	/// <summary>
	/// Has no log method of its own, so WcfToolDisplay reports lists of these only by count.
	/// </summary>
	[Serializable]
	[DataContract]
	public class WcfToolMaintenanceDisplay
	{
		[DataMember]
		public WcfToolMaintenance ToolMaintenance { get; set; }
		[DataMember]
		public WcfMasterMaintenance MasterMaintenance { get; set; }
		[DataMember]
		public WcfMaintenanceType Type { get; set; }
	} // public class WcfToolMaintenanceDisplay

	/// <summary>
	/// Groups a status record with its status type and employee; it has no behaviour.
	/// </summary>
	[Serializable]
	[DataContract]
	public class WcfToolStatusDisplay
	{
		[DataMember]
		public WcfToolStatus ToolStatus { get; set; }
		[DataMember]
		public WcfStatusType StatusType { get; set; }
		[DataMember]
		public WcfEmployee Employee { get; set; }
	} // public class WcfToolStatusDisplay

	/// <summary>
	/// Aggregates one tool with its master, home location, issued-tool details, maintenance and
	/// status lists, unit, placement and originator in a single data-contract object.
	/// </summary>
	[Serializable]
	[DataContract]
	public class WcfToolDisplay : ILoggable
	{
		public const char HomeLocationPathDelimiter = '/';

		[DataMember]
		public WcfTool Tool { get; set; }
		[DataMember]
		public WcfMasterTool MasterTool { get; set; }
		[DataMember]
		public WcfLocation HomeLocation { get; set; }
		[DataMember]
		public WcfIssuedToolDisplay IssuedTool { get; set; }
		[DataMember]
		public List<WcfToolMaintenanceDisplay> Maintenance { get; set; }
		[DataMember]
		public List<WcfToolStatusDisplay> Status { get; set; }
		[DataMember]
		public WcfUnit IssueUnit { get; set; }
		[DataMember]
		public string HomeLocationPath { get; set; }	// computed on demand in shared dll
		[DataMember]
		public string KitParentDescription { get; set; }	// computed on demand in shared dll
		[DataMember]
		public WcfPocket Pocket { get; set; }			// computed on demand in shared dll
		[DataMember]
		public WcfCompartment Compartment { get; set; }	// computed on demand in shared dll
		/// <summary>
		/// An enum, so it is never null; it is logged by name, or by its number if the value is
		/// undefined.
		/// </summary>
		[DataMember]
		public Enums.StatusTypeSupportedDevices SupportedStatusesType { get; set; }
		[DataMember]
		public string TrackingTag { get; set; }
		[DataMember]
		public WcfEmployee Originator { get; set; }

		//NOTE: See GetToolsPerLocation,GetSingleToolInformation,GetToolsPerEmployeeAssignedTo
		//		in ToolProjection for more information on computed Maintenance and Statuses


		public string LogInfo() => LogInfo_JObject().ToString(Newtonsoft.Json.Formatting.None);

		/// <summary>
		/// The issued tool is embedded as a sub-object rather than a string. Lists are summarised
		/// by count: three maintenance entries log 'Count=3', and a null list logs 'Count=' with
		/// nothing after it.
		/// </summary>
		public Newtonsoft.Json.Linq.JObject LogInfo_JObject() =>
			new Newtonsoft.Json.Linq.JObject()
			{
				["Tool"] = Tool?.LogInfo(),
				["MasterTool"] = MasterTool?.LogInfo(),
				["HomeLocation"] = HomeLocation?.LogInfo(),
				["IssuedTool"] = IssuedTool?.LogInfo_JObject(),
				["Maintenance"] = $"Count={Maintenance?.Count}",
				["Status"] = $"Count={Status?.Count}",
				["IssueUnit"] = IssueUnit?.LogInfo(),
				["HomeLocationPath"] = HomeLocationPath,
				["KitParentDescription"] = KitParentDescription,
				["Pocket"] = Pocket?.LogInfo(),
				["Compartment"] = Compartment?.LogInfo(),
				["SupportedStatusesType"] = SupportedStatusesType.ToString(),
				["TrackingTag"] = TrackingTag,
				["Originator"] = Originator?.LogInfo()
			};
	} // public class WcfToolDisplay
} // namespace ToolControlSystem.Wcf
