using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A named sub-location (generic) of the LocationGenerics table. Types holds the uses it is
    /// active for; with none left it counts as deactivated.
    /// </summary>
    [Serializable, DataContract]
    public class WcfLocationGeneric : ILoggable, IScreenObject, I_IdObject
    {
        public WcfLocationGeneric(int id, string name, LocationGenericTypes types)
        {
            Id = id;
            Name = name;
            Types = types;
        }

        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public LocationGenericTypes Types { get; set; }

        public bool Deactivated => Types == LocationGenericTypes.Deactivated;

        public string DisplayName => Name;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Types)} = {Types}; ");

            return sb.ToString();
        }
    }
}
