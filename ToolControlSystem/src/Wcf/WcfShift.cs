/*
 * Carries a shift definition, with its name, start time, end time and day code as plain integers
 * plus a Delete flag, and logs every field in a fixed order.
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
	public class WcfShift : ILoggable
	{
		[DataMember]
		[ExcludeFromUpdateTest]
		public int Id { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public bool Delete { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public int StartTime { get; set; }
		[DataMember]
		public int EndTime { get; set; }
		[DataMember]
		public int DayCode { get; set; }

		/// <summary>
		/// Every member is written unconditionally, so a null Name shows as "Name = ; ".
		/// </summary>
		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0} = {1}; ", nameof(Id), Id));
			sb.Append(String.Format("{0} = {1}; ", nameof(Delete), Delete));
			sb.Append("Name = " + Name + "; ");
			sb.Append(String.Format("{0} = {1}; ", nameof(StartTime), StartTime));
			sb.Append(String.Format("{0} = {1}; ", nameof(EndTime), EndTime));
			sb.Append(String.Format("{0} = {1}; ", nameof(DayCode), DayCode));
			return sb.ToString();
		}
	}
}
