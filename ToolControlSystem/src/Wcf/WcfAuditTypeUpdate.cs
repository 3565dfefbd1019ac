using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Change request for one audit type, either a save or a delete when Delete is true.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAuditTypeUpdate
    {
        [DataMember]
        public WcfAuditType AuditType { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// List of Location IDs for lock group assingments for this audit type.
        /// </summary>
        [DataMember]
        public int[] Locations { get; set; }

        /// <summary>
        /// List of Status Type IDs for tool status types that will involve an audit type for this audit type.
        /// </summary>
        [DataMember]
        public int[] StatusTypes { get; set; }

        /// <summary>
        /// List of Maintenance Type IDs for maintenance types that will involve an audit type for this audit type.
        /// </summary>
        [DataMember]
        public int[] MaintenanceTypes { get; set; }

        /// <summary>
        /// Creates a log friendly description of this instance.
        /// </summary>
        /// <returns>
        /// A string that contains a log friendly description of this instance.
        /// </returns>
        public string LogInfo()
        {
            // AuditType and each array are optional. A null member is left out of the log rather
            // than printed as empty. An empty array prints the label with no IDs.
            StringBuilder sb = new StringBuilder();
            if (AuditType != null)
            {
                sb.Append(AuditType.LogInfo());
            }
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            if (Locations != null)
            {
                sb.Append(@"Locations: " + string.Join(",", Locations) + "; ");
            }
            if (StatusTypes != null)
            {
                sb.Append(@"StatusTypes: " + string.Join(",", StatusTypes) + "; ");
            }
            if (MaintenanceTypes != null)
            {
                sb.Append(@"MaintenanceTypes: " + string.Join(",", MaintenanceTypes) + "; ");
            }
            return sb.ToString();
        }
    }
}
