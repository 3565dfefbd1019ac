/*
 * Pairs a location update with the local location id and local parent id it maps to, plus flags
 * for a tag conflict and a customer id conflict.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfDeviceLocationSyncInfo
    {
        [DataMember]
        public WcfLocationUpdate LocationUpdate { get; set; }

        [DataMember]
        public int LocalLocationId { get; set; }

        [DataMember]
        public int LocalParentId { get; set; }

        [DataMember]
        public bool TagConflict { get; set; }

        [DataMember]
        public bool CustomerIdConflict { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{nameof(LocationUpdate)} (LocalID {LocalLocationId})(LocalParentID {LocalParentId})  = {LocationUpdate?.LogInfo()}; ");
            // Each conflict adds its own highlighted line after the update so it stands out in the
            // log; with no conflict the text is a single line.
            if (TagConflict)
            {
                sb.AppendLine(@"!!! TAG CONFLICT !!!");
            }
            if (CustomerIdConflict)
            {
                sb.AppendLine(@"!!! CUSTOMERID CONFLICT !!!");
            }
            return sb.ToString();
        }

    }
}
