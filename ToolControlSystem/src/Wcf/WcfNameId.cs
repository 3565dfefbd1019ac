/*
 * Pairs an integer id with a display name as a data contract, and logs it as the name followed by
 * the id in parentheses, e.g. "Main (7)".
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfNameId : IScreenObject, I_IdObject, ILoggable
    {
        public WcfNameId(int id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }
        
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember]
        public string DisplayName { get; set; }

        public string LogInfo()
        {
            return $"{DisplayName} ({Id})";
        }
    }
}
