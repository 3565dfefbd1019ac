/*
 * Represents an employee token whose issue, not-before and expiry times travel as epoch numbers.
 * The matching DateTime views are recomputed through a shared helper on every read. A token is
 * marked deleted by zeroing all three times, and IsDeleted checks for exactly that state.
 */
using System;
using Common;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfEmployeeToken
	{
		[DataMember]
		public int EmployeeId { get; set; }

		[DataMember]
		public string EmployeeName { get; set; }

		[DataMember]
		public long IssuedAt { get; set; }

		public DateTime IssuedAtDateTime { get { return DateTimeExtensions.FromEpochToDateTime(IssuedAt); } }

		[DataMember]
		public long NotBefore { get; set; }

		public DateTime NotBeforeDateTime { get { return DateTimeExtensions.FromEpochToDateTime(NotBefore); } }

		[DataMember]
		public long Expires { get; set; }

		public DateTime ExpiresDateTime { get { return DateTimeExtensions.FromEpochToDateTime(Expires); } }

		/// <summary>
		/// The parameterless constructor is private, so other code must use the four-argument
		/// constructor. EmployeeName is not set by either constructor and has to be assigned
		/// separately.
		/// </summary>
		private WcfEmployeeToken()
		{
		}

		public WcfEmployeeToken(int employeeId, long issuedAt, long notBefore, long expires)
		{
			EmployeeId = employeeId;
			IssuedAt = issuedAt;
			NotBefore = notBefore;
			Expires = expires;
		}

		/// <summary>
		/// Determines if the token has been deleted
		/// </summary>
		[ExcludeFromUpdateTest]
		public bool IsDeleted
		{
			get
			{
				// All three values must be zero. A token with only Expires at zero still counts as
				// not deleted.
				return IssuedAt == 0 && NotBefore == 0 && Expires == 0;
			}
		}

		/// <summary>
		/// Marks the token as deleted
		/// </summary>
		public void Delete()
		{
			IssuedAt = 0;
			NotBefore = 0;
			Expires = 0;
		}

		/// <summary>
		/// EmployeeName is not written to the log.
		/// </summary>
		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0} = {1}; ", nameof(EmployeeId), EmployeeId));
			sb.Append(String.Format("{0} = {1}; ", nameof(IssuedAt), IssuedAt));
			sb.Append(String.Format("{0} = {1}; ", nameof(NotBefore), NotBefore));
			sb.Append(String.Format("{0} = {1}; ", nameof(Expires), Expires));
			return sb.ToString();
		}
	}
}
