/*
 * Describes a notification rule as a data contract. It names a required source location, an
 * optional destination employee or group, an optional status, and flags for all statuses, alerts,
 * email and text. LogInfo joins these into one log string of "name = value; " pairs.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable(), DataContract]
    public class WcfNotification : ILoggable
    {
        [DataMember]
        public int SourceLocationId { get; set; }

        [DataMember]
        public int? DestEmployeeId { get; set; }

        [DataMember]
        public int? DestGroupId { get; set; }

        [DataMember]
        public int? StatusId { get; set; }

        [DataMember]
        public bool AllStatuses { get; set; }

        [DataMember]
        public bool Alerts { get; set; }

        [DataMember]
        public bool SendEmail { get; set; }

        [DataMember]
        public bool SendText { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0} = {1}; ", "SourceLocationId", SourceLocationId));
            // Unset nullable ids are left out of the string entirely rather than printed blank.
            // For example, SourceLocationId 1 with only DestGroupId 4 set gives "SourceLocationId
            // = 1; DestGroupId = 4; AllStatuses = False; ...".
            if (DestEmployeeId != null)
                sb.Append(string.Format("{0} = {1}; ", "DestEmployeeId", DestEmployeeId.Value));
            if (DestGroupId != null)
                sb.Append(string.Format("{0} = {1}; ", "DestGroupId", DestGroupId.Value));
            if (StatusId != null)
                sb.Append(string.Format("{0} = {1}; ", "StatusId", StatusId.Value));
            // The four flags are always written, formatted by string.Format as True or False.
            sb.Append(string.Format("{0} = {1}; ", "AllStatuses", AllStatuses));
            sb.Append(string.Format("{0} = {1}; ", "Alerts", Alerts));
            sb.Append(string.Format("{0} = {1}; ", "SendEmail", SendEmail));
            sb.Append(string.Format("{0} = {1}; ", "SendText", SendText));
            return sb.ToString();
        }
    }
}
