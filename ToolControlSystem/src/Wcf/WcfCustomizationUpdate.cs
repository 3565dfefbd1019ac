/*
 * Describes a change to a customization: deleting it, or setting it as a default for an optional
 * single employee or location. It also carries lists of employee and location ids. LogInfo
 * reflects which of these apply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfCustomizationUpdate : ILoggable
    {
        [DataMember]
        public WcfCustomization Customization { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public bool IsSetDefault { get; set; }

        [DataMember]
        public int? EmployeeId { get; set; }

        [DataMember]
        public int? LocationId { get; set; }

        [DataMember]
        public List<int> EmployeeIds { get; set; }

        [DataMember]
        public List<int> LocationIds { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // A null customization still produces a line, so the log shows that the update carried
            // none.
            sb.AppendLine($"{Customization?.LogInfo() ?? "null customization"}");

            // For a delete, only the Delete flag is logged. Otherwise, with IsSetDefault true and
            // EmployeeId 5, the text is 'IsSetDefault = True; EmployeeId = 5; '.
            if (Delete)
            {
                sb.Append($"{nameof(Delete)} = {Delete}; ");
            }
            else
            {
                sb.Append($"{nameof(IsSetDefault)} = {IsSetDefault}; ");
                if (EmployeeId != null)
                {
                    sb.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
                }
                if (LocationId != null)
                {
                    sb.Append($"{nameof(LocationId)} = {LocationId}; ");
                }
            }

            // Both lists are logged by count only, for example 'EmployeeIds = len 3; ', whichever
            // branch ran above.
            if (EmployeeIds != null)
            {
                sb.Append($"{nameof(EmployeeIds)} = len {EmployeeIds.Count}; ");
            }

            if (LocationIds != null)
            {
                sb.Append($"{nameof(LocationIds)} = len {LocationIds.Count}; ");
            }

            return sb.ToString();
        }
    }
}
