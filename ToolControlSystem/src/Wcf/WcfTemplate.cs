/*
 * Pairs a template's Id with its display name for screens and transfer, and logs both values.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfTemplate : IScreenObject, I_IdObject, ILoggable
	{
		/// <summary>
		/// The name argument goes straight into DisplayName. The parameterless constructor leaves
		/// Id at 0 and DisplayName null.
		/// </summary>
		public WcfTemplate(int id, string name)
		{
			Id = id;
			DisplayName = name;
		}
		public WcfTemplate()
		{
		}

		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public string DisplayName { get; set; }

		public string LogInfo()
		{
			return
				String.Format("{0}: {1}; ", nameof(Id), Id) +
				String.Format("{0}: {1}; ", nameof(DisplayName), DisplayName);
		}
	}
}
