/*
 * Carries a template change made up of its name, a Delete flag and the generic junctions it holds.
 * LogInfo writes it with a bounded preview of those generics.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfTemplateUpdate : ILoggable, IScreenObject, I_IdObject
	{
		[DataMember]
		[ExcludeFromUpdateTest]
		public int Id { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public bool Delete { get; set; }
		[DataMember]
		public WcfTemplateGenericJunction[] Generics { get; set; }
		public string DisplayName { get { return Name; } }

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0} = {1}; ", nameof(Id), Id));
			sb.Append("Name = " + Name + "; ");
			sb.Append(String.Format("{0} = {1}; ", nameof(Delete), Delete));
			if (Generics != null)
			{
				// The full count is logged, but only the first ten junctions are listed, each in
				// its ToString form. With 25 generics, the line shows the count 25 followed by ten
				// entries.
				sb.Append(String.Format("{0} count: ({1} {2} )", nameof(Generics), Generics.Length, String.Join(", ", Generics.Take(10))));
			}
			return sb.ToString();
		}
	}
}
