/*
 * Maps a legacy id and serial number to a tool id, serializable by attribute and by data contract.
 * LogInfo joins the three values into one semicolon-separated log line.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfLegacyTool
    {
        [DataMember]
        public int LegacyId { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public int ToolId { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(LegacyId)} = {LegacyId}; ");
            sb.Append("SerialNumber = " + SerialNumber + "; ");
            sb.Append($"{nameof(ToolId)} = {ToolId}; ");
            return sb.ToString();
        }
    }
}
