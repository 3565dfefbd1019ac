/*
 * Describes a tool status type for screens and for transfer. AndonCustomBehavior packs two other
 * members into one int: the sign bit holds SuppressCustomBehavior and the low 31 bits hold
 * AndonLightBehavior. Reading or writing that property therefore keeps all three members in step.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfStatusType : ILoggable, IScreenObject, I_IdObject
	{
		[DataMember]
		[ExcludeFromUpdateTest]
		public int Id { get; set; }
		[DataMember]
		public WcfCustomText NameText { get; set; }
		[DataMember]
		public WcfCustomText AbbrevText { get; set; }
		[DataMember]
		public string Background { get; set; }
		[DataMember]
		public StatusTypeSupportedDevices SupportedDevices { get; set; }
		[DataMember]
		public StatusTypeBehaviors Behavior { get; set; }
		[DataMember]
		public bool ReturnClearPrompt { get; set; }
		[DataMember]
		public bool BlockSetPresent { get; set; }
		[DataMember]
		public int AndonCustomBehavior
		{
			get
			{
				// With SuppressCustomBehavior true and AndonLightBehavior 5, the result is
				// Int32.MinValue | 5, a negative number. With SuppressCustomBehavior false, the
				// result is plain 5.
				return SuppressCustomBehavior ? Int32.MinValue | (int)AndonLightBehavior : (int)AndonLightBehavior;
			}
			set
			{
				// The setter splits the value back apart: a set sign bit turns
				// SuppressCustomBehavior on, and masking with Int32.MaxValue removes that bit.
				// Writing Int32.MinValue | 5 yields true and 5. All three members are data
				// members, so whichever is set last during deserialization decides the values.
				if ((value & Int32.MinValue) == 0)
				{
					SuppressCustomBehavior = false;
					AndonLightBehavior = (StatusTypeAndonCustomBehaviors)value;
				}
				else
				{
					SuppressCustomBehavior = true;
					AndonLightBehavior = (StatusTypeAndonCustomBehaviors)(value & Int32.MaxValue);
				}
			}
		}
		[DataMember]
		public StatusTypeAndonCustomBehaviors AndonLightBehavior { get; set; }
		[DataMember]
		public bool SuppressCustomBehavior { get; set; }
		[DataMember]
		public bool Protected { get; set; }
		[DataMember]
		public bool UndefinedState { get; set; }
		/// <summary>
		/// NameText is read without a null check, so it must be set before DisplayName is used.
		/// </summary>
		public string DisplayName { get { return NameText.ToString(); } }

		public bool AllowsManagedOutOfBoxBehavior()
		{
			if (Protected)
			{
				// A protected status type allows the behavior only when its Id, read as a
				// ToolStatuses value, is a tool process status. An unprotected one always allows
				// it.
				return ((ToolStatuses)Id).IsToolProcessStatus();
			}
			return true;
		}

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0} = {1}; ", nameof(Id), Id));
			if (NameText != null)
			{
				sb.Append("NameText = " + NameText.LogInfo() + "; ");
			}
			if (AbbrevText != null)
			{
				sb.Append("AbbrevText = " + AbbrevText.LogInfo() + "; ");
			}
			sb.Append("Background = " + Background + "; ");
			// SupportedDevices is written in binary so that individual flags are visible. For
			// example, a value of 5 prints as 101.
			sb.Append("SupportedDevices = " + Convert.ToString((int)SupportedDevices, 2) + "; ");
			sb.Append(String.Format("{0} = {1}; ", nameof(Protected), Protected));
			sb.Append(String.Format("{0} = {1}; ", nameof(Behavior), Behavior));
			sb.Append(String.Format("{0} = {1}; ", nameof(ReturnClearPrompt), ReturnClearPrompt));
			sb.Append(String.Format("{0} = {1}; ", nameof(BlockSetPresent), BlockSetPresent));
			sb.Append(String.Format("{0} = {1}; ", nameof(AndonLightBehavior), AndonLightBehavior));
			sb.Append(String.Format("{0} = {1}; ", nameof(SuppressCustomBehavior), SuppressCustomBehavior));
			sb.Append(String.Format("{0} = {1}; ", nameof(UndefinedState), UndefinedState));
			return sb.ToString();
		}
	}
}
