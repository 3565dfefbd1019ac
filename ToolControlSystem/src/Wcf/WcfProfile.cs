using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Profiles table with the permissions it grants. A profile that is deleted
    /// may name a replacement profile, which its users move to.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfile : ILoggable, I_IdObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool Protected { get; set; }
        [IsDbNullable]
        [DataMember]
        public int? ReplacementProfileId { get; set; }
        [DataMember]
        public bool Delete { get; set; }
        [DataMember]
        public WcfPermission[] Permissions { get; set; }

        /// <summary>
        /// True when the other profile has the same name, protected bit and permissions (in any
        /// order); ids are not compared.
        /// </summary>
        public bool ProfilesMatch(WcfProfile other)
        {
            if (other == null || Name != other.Name || Protected != other.Protected)
                return false;
            if (Permissions == null || other.Permissions == null)
                return Permissions == other.Permissions;
            return Permissions.Length == other.Permissions.Length
                && Permissions.All(p => other.Permissions.Any(op => op.Task == p.Task && op.Allowed == p.Allowed));
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Protected)} = {Protected}; ");
            if (ReplacementProfileId.HasValue)
                sb.Append($"{nameof(ReplacementProfileId)} = {ReplacementProfileId.Value}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            if (Permissions != null)
                sb.Append($"{nameof(Permissions)} = {string.Join(", ", Permissions.Where(p => p.Allowed).Select(p => p.Task))}; ");

            return sb.ToString();
        }
    }
}
