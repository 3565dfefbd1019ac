/*
 * Ties a badge string to an employee until an end time, and logs the three values.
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
	public class WcfTemporaryBadge : ILoggable
	{
		[DataMember]
		public string Badge { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public int EmployeeId { get; set; }
		[DataMember]
		public DateTime EndTime { get; set; }

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Badge = " + Badge + "; ");
			sb.Append(String.Format("{0} = {1}; ", nameof(EmployeeId), EmployeeId));
			// The "g" format writes the current culture's short date and time, so seconds are
			// dropped. The UTC label is fixed text, and the value itself is not converted.
			sb.Append(String.Format("{0} (UTC) = {1:g}; ", nameof(EndTime), EndTime));
			return sb.ToString();
		}
	}
}
