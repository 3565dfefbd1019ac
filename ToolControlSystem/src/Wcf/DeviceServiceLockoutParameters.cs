/*
 * Holds the device-service lockout settings for transfer and renders them as one log line.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class DeviceServiceLockoutParameters
	{
		[DataMember]
		public string Access { get; set; }
		[DataMember]
		public bool Enabled { get; set; }
		[DataMember]
		public int AllowedAttempts { get; set; }
		[DataMember]
		public int LockoutDuration { get; set; }

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			// Access is logged only as empty or present, never by its value. Null and empty
			// strings both count as empty.
			if (String.IsNullOrEmpty(Access))
			{
				sb.Append("(Access is empty); ");
			}
			else
			{
				sb.Append("(Access has value); ");
			}
			// The flag and the two numbers are always written after it, in this order.
			sb.Append(String.Format("{0} = {1}; ", nameof(Enabled), Enabled));
			sb.Append(String.Format("{0} = {1}; ", nameof(AllowedAttempts), AllowedAttempts));
			sb.Append(String.Format("{0} = {1}; ", nameof(LockoutDuration), LockoutDuration));
			return sb.ToString();
		}
	}
}
