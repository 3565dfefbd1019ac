/*
 * Describes one notification setting as a data contract. It holds a source location, an optional
 * target employee, group and status, text and email switches, the tool statuses that trigger each
 * channel, and a delete flag. LogInfo turns all but the delete flag into one line of log text.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfNotificationUpdate : ILoggable
    {
        /// <summary>
        /// Not nullable, so an unset value is logged as 0.
        /// </summary>
        [DataMember]
        public int SourceLocationId { get; set; }
        [DataMember]
        public int? DestEmployeeId { get; set; }
        [DataMember]
        public int? DestGroupId { get; set; }
        [DataMember]
        public int? StatusId { get; set; }
        [DataMember]
        public bool TextAllStatuses { get; set; }
        [DataMember]
        public bool EmailAllStatuses { get; set; }
        [DataMember]
        public bool TextAlerts { get; set; }
        [DataMember]
        public bool EmailAlerts { get; set; }
        [DataMember]
        public ToolStatuses[] TextEvents { get; set; }
        [DataMember]
        public ToolStatuses[] EmailEvents { get; set; }
        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// The nullable ids appear only when they hold a value, while the four switches are always
        /// written. Event arrays are joined with ", " using each status's enum text, and an empty
        /// array writes its label with nothing after it. Delete is not included.
        /// </summary>
        public string LogInfo()
        {
            var lStringBuilder = new StringBuilder();
            lStringBuilder.Append($"{nameof(SourceLocationId)} = {SourceLocationId}; ");
            if (DestEmployeeId != null)
            {
                lStringBuilder.Append($"{nameof(DestEmployeeId)} = {DestEmployeeId.Value}; ");
            }
            if (DestGroupId != null)
            {
                lStringBuilder.Append($"{nameof(DestGroupId)} = {DestGroupId.Value}; ");
            }
            if (StatusId != null)
            {
                lStringBuilder.Append($"{nameof(StatusId)} = {StatusId.Value}; ");
            }
            lStringBuilder.Append($"{nameof(TextAllStatuses)} = {TextAllStatuses}; ");
            lStringBuilder.Append($"{nameof(EmailAllStatuses)} = {EmailAllStatuses}; ");
            lStringBuilder.Append($"{nameof(TextAlerts)} = {TextAlerts}; ");
            lStringBuilder.Append($"{nameof(EmailAlerts)} = {EmailAlerts}; ");
            if (TextEvents != null)
            {
                lStringBuilder.Append($"{nameof(TextEvents)} = " + string.Join(", ", TextEvents) + "; ");
            }
            if (EmailEvents != null)
            {
                lStringBuilder.Append($"{nameof(EmailEvents)} = " + string.Join(", ", EmailEvents) + "; ");
            }

            return lStringBuilder.ToString();
        }
    }
}
