/*
 * Records one link between a template and a generic, together with its work-order flag, and logs
 * all three values.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfTemplate_Generic : ILoggable
	{
		/// <summary>
		/// Unlike WcfTemplateGenericJunction, this form carries TemplateId, has settable properties
		/// and has a public parameterless constructor.
		/// </summary>
		public WcfTemplate_Generic(int templateId, int genericId, bool workOrderEnabled)
		{
			TemplateId = templateId;
			GenericId = genericId;
			WorkOrderEnabled = workOrderEnabled;
		}
		public WcfTemplate_Generic()
		{
		}

		[DataMember]
		public int TemplateId { get; set; }

		[DataMember]
		public int GenericId { get; set; }

		[DataMember]
		public bool WorkOrderEnabled { get; set; }

		public string LogInfo()
		{
			return
				String.Format("{0}: {1}; ", nameof(TemplateId), TemplateId) +
				String.Format("{0}: {1}; ", nameof(GenericId), GenericId) +
				String.Format("{0}: {1}; ", nameof(WorkOrderEnabled), WorkOrderEnabled);
		}
	}
}
