/*
 * Carries a location id together with the sync records for its sub-locations, serialized as a WCF
 * data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [System.Serializable]
    public class WcfDeviceSubLocationSyncInfo
    {
        [DataMember]
        public int LocationId { get; set; }
        [DataMember]
        public List<WcfDeviceLocationSyncInfo> SubLocations { get; set; }
    }
}
