using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The whole set of profiles that one profile may grant; it replaces the stored set.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfilesGrantingUpdate : ILoggable
    {
        [DataMember]
        public int ProfileId { get; set; }
        [DataMember]
        public WcfProfileGranting[] ProfilesGranted { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ProfileId)} = {ProfileId}; ");
            if (ProfilesGranted != null)
            {
                sb.Append($"{nameof(ProfilesGranted)}: ");
                foreach (var granting in ProfilesGranted)
                {
                    sb.Append(granting.LogInfo());
                }
            }
            return sb.ToString();
        }
    }
}
