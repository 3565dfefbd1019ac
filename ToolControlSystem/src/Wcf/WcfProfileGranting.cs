/*
 * Records that one profile may create or modify another, as two profile ids in a data contract.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Profile X can grant (create/modify) profile Y
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfileGranting : ILoggable
    {
        [DataMember]
        public int GrantingProfileId { get; set; }
        [DataMember]
        public int TargetProfileId { get; set; }
        
        public string LogInfo()
        {
            // Logs the granting id first, then the target id.
            return $"{ nameof(WcfProfileGranting)}: {GrantingProfileId}, {TargetProfileId}; ";
        }
    }
}
