/*
 * Describes one tool-in-process entry: the tool or personal tool it concerns, an optional tracking
 * id, start time and originator, the responsible employee, the location and compartment, and an
 * optional destination location or employee. Members in the Non-Sql region are display values
 * carried alongside the stored ones. ImportStartInfo carries the identity, originator and start
 * time over from another instance, and LogInfo writes everything as 'Name = value;' pairs.
 */
using Common;
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;
using System.Text;

namespace ToolControlSystem.Wcf
{
	/*
 * NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: 
 * WcfToolInProcess objects get mapped to the ToolInProcess sql table via reflection
 * so changes to the fields of this object requires recompiling 
 * ToolHandler and the ToolControlSystem projections as well as redeploying 
 * the Sql db (RuntimeDatabase)
 * 
 * NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: NOTE: */

	[Serializable]
	[DataContract]
	public class WcfToolInProcess : ILoggable
	{
		[ExcludeFromUpdateTest]
		[DataMember]
		public int Id { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int? ToolID { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int? PersonalToolID { get; set; }
		[DataMember]
		public int? TrackingID { get; set; }
		/// <summary>
		/// A DateTime, so it is DateTime.MinValue until set or imported.
		/// </summary>
		[ExcludeFromUpdateTest]
		[DataMember]
		public DateTime StartTime { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int OriginatorID { get; set; }
		[DataMember]
		public int RespEmpId { get; set; }
		[DataMember]
		public int LocationId { get; set; }
		[DataMember]
		public int? Compartment { get; set; }
		[DataMember]
		public int? DestLocationId { get; set; }
		[DataMember]
		public int? DestEmpId { get; set; }


		#region Non-Sql fields
		[DataMember]
		[ExcludeFromUpdateTest]
		public string LocationDisplayName { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public WcfNameId IssuedToEmp { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public string OriginatorDisplayName { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public string RespEmpDisplayName { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public string DestEmpDisplayName { get; set; }
		#endregion

		/// <summary>
		/// Copies only Id, OriginatorID and StartTime; every other field keeps its current value. A
		/// null startInfo throws NullReferenceException.
		/// </summary>
		public void ImportStartInfo(WcfToolInProcess startInfo)
		{
			Id = startInfo.Id;
			OriginatorID = startInfo.OriginatorID;
			StartTime = startInfo.StartTime;
		}

		/// <summary>
		/// Pairs end with ';' and no following space. Nullable ids are always written, with nothing
		/// after the equals sign when null, for example 'ToolID = ;'. Display names appear only
		/// when non-null, IssuedToEmp is written through its own LogInfo, and StartTime uses the
		/// current culture's date format.
		/// </summary>
		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(string.Format("{0} = {1};", "Id", Id));
			sb.Append(string.Format("{0} = {1};", "ToolID", ToolID));
			sb.Append(string.Format("{0} = {1};", "PersonalToolID", PersonalToolID));
			sb.Append(string.Format("{0} = {1};", "TrackingID", TrackingID));
			sb.Append(string.Format("{0} = {1};", "StartTime", StartTime));
			sb.Append(string.Format("{0} = {1};", "OriginatorID", OriginatorID));
			sb.Append(string.Format("{0} = {1};", "Compartment", Compartment));
			sb.Append(string.Format("{0} = {1};", "DestLocationId", DestLocationId));
			sb.Append(string.Format("{0} = {1};", "DestEmpId", DestEmpId));
			if (OriginatorDisplayName != null)
				sb.Append("OriginatorDisplayName = " + OriginatorDisplayName + ";");
			sb.Append(string.Format("{0} = {1};", "RespEmpId", RespEmpId));
			if (RespEmpDisplayName != null)
				sb.Append("RespEmpDisplayName = " + RespEmpDisplayName + ";");

			sb.Append(string.Format("{0} = {1};", "LocationId", LocationId));
			if (LocationDisplayName != null)
				sb.Append("LocationDisplayName = " + LocationDisplayName + ";");
			if (IssuedToEmp != null)
				sb.Append("IssuedToEmp = " + IssuedToEmp.LogInfo() + ";");
			if (DestEmpDisplayName != null)
				sb.Append("DestEmpDisplayName = " + DestEmpDisplayName + ";");

			return sb.ToString();
		}
	}

}
