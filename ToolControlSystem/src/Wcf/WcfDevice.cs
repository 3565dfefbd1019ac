/*
 * Carries one device's serial number, software version, last connection time, default inventory
 * location and tool, detection tolerance and host details as a WCF data contract. LogInfo writes
 * these as name = value pairs. The first six are always included, and the three host strings are
 * added only when they have content.
 */
using Common;
using System;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfDevice : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [IsDbNullable]
        [DataMember]
        public DateTime? LastConnect { get; set; }

        //default inventory
        [ExcludeFromUpdateTest]
        [DataMember]
        public int InventoryLocationId { get; set; }

        // default tool
        [ExcludeFromUpdateTest]
        [DataMember]
        public int? ToolId { get; set; }

        [DataMember]
        public int DetectionTolerance { get; set; }

        [DataMember]
        public string PcInfo { get; set; }

        [DataMember]
        public string OsVersion { get; set; }

        [DataMember]
        public string HwInfo { get; set; }

        /// <summary>
        /// Returns a log string that provides the value for each property in the object.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SerialNumber = " + SerialNumber + "; ");
            sb.Append("SoftwareVersion = " + SoftwareVersion + "; ");
            // A null LastConnect or ToolId formats as empty, so the pair still appears with
            // nothing after the equals sign. A set LastConnect follows the current culture's date
            // format.
            sb.Append(string.Format("{0} = {1}; ", nameof(LastConnect), LastConnect));
            sb.Append(string.Format("{0} = {1}; ", nameof(InventoryLocationId), InventoryLocationId));
            sb.Append(string.Format("{0} = {1}; ", nameof(ToolId), ToolId));
            sb.Append(string.Format("{0} = {1}; ", nameof(DetectionTolerance), DetectionTolerance));

            // PcInfo, OsVersion and HwInfo are omitted when null or empty. SerialNumber and
            // SoftwareVersion are always written, even when null.
            if (!string.IsNullOrEmpty(PcInfo))
            {
                sb.Append("PcInfo = " + PcInfo + "; ");
            }

            if (!string.IsNullOrEmpty(OsVersion))
            {
                sb.Append("OsVersion = " + OsVersion + "; ");
            }

            if (!string.IsNullOrEmpty(HwInfo))
            {
                sb.Append("HwInfo = " + HwInfo + "; ");
            }

            return sb.ToString();
        }
    }
}
