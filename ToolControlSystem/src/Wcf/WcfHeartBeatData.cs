/*
 * Carries a software version string, a service timestamp and a time-synchronization flag as a data
 * contract with no logic.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfHeartBeatData
    {
        [DataMember]
        public string SoftwareVersion { get; set; }
        [DataMember]
        public DateTime ServiceTime { get; set; }
        [DataMember]
        public bool SynchronizeTime { get; set; }
    }
}
