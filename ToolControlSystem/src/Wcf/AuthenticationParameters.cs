/*
 * Holds authentication settings as a data contract. LogInfo turns them into one
 * semicolon-separated line, writing some values always and others only when they are set.
 */
using ToolControlSystem.Enums;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class AuthenticationParameters
	{
		[DataMember]
		public AuthenticationMode Mode { get; set; }
		[DataMember]
		public string[] UserDomains { get; set; }
		[DataMember]
		[ExcludeFromMatchTest]
		public int? EmployeeId { get; set; }
		[DataMember]
		[ExcludeFromMatchTest]
		public string EmployeeUserName { get; set; }
		[DataMember]
		[ExcludeFromMatchTest]
		public string Login { get; set; }
		[DataMember]
		[ExcludeFromMatchTest]
		[ExcludeFromUpdateTest]
		public bool BypassLoginCheck { get; set; }

		/// <summary>
		/// Builds the line in a fixed order: Mode and BypassLoginCheck always, then UserDomains
		/// only when the array is non-null, then EmployeeId and EmployeeUserName only when
		/// EmployeeId has a value. Login is never written. For example, domains {"a","b"} give
		/// "UserDomains: a,b; ".
		/// </summary>
		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0}: {1}; ", nameof(Mode), Mode));
			sb.Append(String.Format("{0} : {1}; ", nameof(BypassLoginCheck), BypassLoginCheck));
			if (UserDomains != null)
			{
				sb.Append("UserDomains: " + String.Join(",", UserDomains) + "; ");
			}
			if (EmployeeId.HasValue)
			{
				sb.Append(String.Format("{0}: {1}; ", nameof(EmployeeId), EmployeeId.Value));
				sb.Append("EmployeeUserName: " + EmployeeUserName + "; ");
			}
			return sb.ToString();
		}
	}
}
