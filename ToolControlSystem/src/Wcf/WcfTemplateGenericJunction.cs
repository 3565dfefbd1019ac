/*
 * An immutable value pairing a generic's Id with its work-order flag. Both fields are set only by
 * its constructor.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public struct WcfTemplateGenericJunction
	{
		[DataMember]
		public readonly int GenericId;
		[DataMember]
		public readonly bool WorkOrderEnabled;
		public WcfTemplateGenericJunction(int genericId, bool workOrderEnabled)
		{
			GenericId = genericId;
			WorkOrderEnabled = workOrderEnabled;
		}
		/// <summary>
		/// WcfTemplateUpdate's log uses this short form for each entry, for example "Id: 12 WO:
		/// True".
		/// </summary>
		public override string ToString()
		{
			return String.Format("Id: {0} WO: {1}", GenericId, WorkOrderEnabled);
		}
	}
}
