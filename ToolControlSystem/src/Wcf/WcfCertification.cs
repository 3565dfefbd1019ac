/*
 * Holds a serializable certification record, an Id, a Delete flag and a custom text, which
 * supplies both its display name and part of its log string.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;
using System.Text;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfCertification : IScreenObject, ILoggable, I_IdObject
	{
		[ExcludeFromUpdateTest]
		[DataMember]
		public int Id { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public bool Delete { get; set; }
		[DataMember]
		public WcfCustomText CustomText { get; set; }

		/// <summary>
		/// Throws NullReferenceException when CustomText is null, unlike LogInfo, which skips a
		/// null CustomText.
		/// </summary>
		public string DisplayName => CustomText.ToString();

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format("{0} = {1}; ", "Id", Id));
			sb.Append(string.Format("{0} = {1}; ", "Delete", Delete));
			if (CustomText != null)
				sb.Append("CustomText = " + CustomText.LogInfo() + "; ");

			return sb.ToString();
		}

	}  // public class WcfCertification
}
