/*
 * Links an owner and a profile to a location by id, and logs all three ids on one line, including
 * any zeros.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfProfileToLocation : ILoggable
    {
        [DataMember]
        public int OwnerID { get; set; }
        [DataMember]
        public int ProfileID { get; set; }
        [DataMember]
        public int LocationID { get; set; }

        public string LogInfo()
        {
            return $"{nameof(OwnerID)}: {OwnerID}, {nameof(ProfileID)}: {ProfileID}, {nameof(LocationID)}: {LocationID}; ";
        }
    }
}
