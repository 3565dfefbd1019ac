/*
 * Bundles a location with what is sent alongside it: its parent, configuration, audit type ids,
 * employee and group profile relations, tool quantity monitors, favourite location ids and two
 * processing switches. LogInfo turns the bundle into one log string. It delegates to the nested
 * objects' own LogInfo methods and reports the profile lists only by count.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Linq;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfLocationUpdate : ILoggable
    {
        [DataMember]
        public WcfLocation Location { get; set; }
        [DataMember]
        public int? ParentId { get; set; }
        [DataMember]
        public WcfConfig Configuration { get; set; }
        [DataMember]
        public List<int> AuditTypeIds { get; set; }
        [DataMember]
        public List<WcfProfileRelation> EmployeeProfiles { get; set; }
        [DataMember]
        public List<WcfProfileRelation> GroupProfiles { get; set; }
        [DataMember]
        public WcfToolQuantityMonitor[] ToolQuantityMonitors { get; set; }
        [DataMember]
        public List<int> LocationFavoriteIds { get; set; }
        [DataMember]
        public bool DeactivateToolsOfDeactivatedDevice { get; set; }

        [DataMember]
        public bool OperateOnSubLocationsOnly { get; set; }

        /// <summary>
        /// Returns a log string that provides the value for each property in the object.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            if (Location != null)
            {
                sb.Append(Location.LogInfo());

                // Both switches are logged only inside this block, so neither appears when
                // Location is null, even if set. DeactivateToolsOfDeactivatedDevice is shown only
                // for a deactivated location.
                if (Location.Deactivated)
                {
                    sb.Append(string.Format("{0}: {1}; ", nameof(DeactivateToolsOfDeactivatedDevice), DeactivateToolsOfDeactivatedDevice));
                }

                if (OperateOnSubLocationsOnly)
                {
                    sb.Append("PROCESSING SUB LOCATIONS ONLY SPECIAL MODE; ");
                }
            }

            if (ParentId.HasValue)
                sb.Append(string.Format("{0}: {1}; ", nameof(ParentId), ParentId.Value));
            if (EmployeeProfiles != null)
                sb.Append(string.Format("{0} count {1}; ", nameof(EmployeeProfiles), EmployeeProfiles.Count()));
            if (GroupProfiles != null)
                sb.Append(string.Format("{0} count {1}; ", nameof(GroupProfiles), GroupProfiles.Count()));
            // The ids are comma-joined, and this entry has no trailing semicolon, so the next
            // entry follows it directly.
            if (AuditTypeIds != null)
                sb.Append("AuditTypeIds: " + string.Join(", ", AuditTypeIds));
            // The configuration's pairs start on a new line.
            if (Configuration != null)
                sb.Append("\n" + Configuration.LogInfo());
            if (ToolQuantityMonitors != null)
            {
                sb.Append("ToolQuantityMonitors: ");
                // Monitor entries are concatenated back to back with no separator added here.
                foreach (var item in ToolQuantityMonitors)
                    sb.Append(item.LogInfo());
            }
            if (LocationFavoriteIds != null)
            {
                sb.Append("LocationFavoriteIds: " + string.Join(", ", LocationFavoriteIds));
            }

            return sb.ToString();
        }

    }
}
