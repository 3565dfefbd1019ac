/*
 * Links a tag string to optional tool, location, master tool and tracking identifiers, with a
 * Delete flag. LogInfo writes the tag together with only those identifiers that are set.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfTag
	{
		/// <summary>
		/// The parameterless constructor is private, so other code builds tags through the
		/// five-argument constructor, which leaves Delete false.
		/// </summary>
		private WcfTag()
		{
		}

		public WcfTag(string tag, int? toolId, int? locationId, int? masterToolId, int? trackingId)
		{
			Tag = tag;
			ToolId = toolId;
			LocationId = locationId;
			MasterToolID = masterToolId;
			TrackingID = trackingId;
		}

		[DataMember]
		public string Tag { get; set; }
		[DataMember]
		public int? ToolId { get; set; }
		[DataMember]
		public int? LocationId { get; set; }
		[DataMember]
		public int? MasterToolID { get; set; }
		[DataMember]
		public int? TrackingID { get; set; }
		[DataMember]
		public bool Delete { get; set; }

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Tag = " + Tag + "; ");
			// Each identifier is skipped when it is null. A tag tied only to tool 7 logs as "Tag =
			// x; ToolId = 7; Delete = False; ".
			if (ToolId.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(ToolId), ToolId));
			}
			if (LocationId.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(LocationId), LocationId));
			}
			if (MasterToolID.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(MasterToolID), MasterToolID));
			}
			if (TrackingID.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(TrackingID), TrackingID));
			}
			sb.Append(String.Format("{0} = {1}; ", nameof(Delete), Delete));
			return sb.ToString();
		}
	}
}
