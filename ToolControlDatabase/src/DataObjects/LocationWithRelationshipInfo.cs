/*
 * Bundles one location with its parent id, its child ids and its employee and group profile
 * relations, and turns the whole set into one log line through LogInfo. The constructor keeps the
 * lists it is handed, so the log shows their contents at the moment LogInfo runs.
 */
using System;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.DataObjects
{
    public class LocationWithRelationshipInfo : ILoggable
    {
        public LocationWithRelationshipInfo(WcfLocation location, int? parentId, List<int> childIds, List<WcfProfileRelation> employeeProfiles, List<WcfProfileRelation> groupProfiles)
        {
            Location = location;
            ParentId = parentId;
            ChildIds = childIds;
            EmployeeProfiles = employeeProfiles;
            GroupProfiles = groupProfiles;
        }

        public WcfLocation Location { get; }

        public int? ParentId { get; set; }
        public List<int> ChildIds { get; set; }

        public List<WcfProfileRelation> EmployeeProfiles { get; set; }

        public List<WcfProfileRelation> GroupProfiles { get; set; }

        /// <summary>
        /// Expects Location and all three lists to be non-null. A null ParentId prints as nothing
        /// after the equals sign, and each profile relation is written with its own LogInfo,
        /// comma-separated.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Location = " + Location.LogInfo() + "; ");
            sb.Append($"{nameof(ParentId)} = {ParentId}; ");
            sb.Append($"ChildIds = " + String.Join(",", ChildIds) + "; ");
            sb.Append($"EmployeeProfiles = " + String.Join(",", EmployeeProfiles.Select(p => p.LogInfo())) + " ");
            sb.Append($"GroupProfiles = " + String.Join(",", GroupProfiles.Select(p => p.LogInfo())) + " ");
            return sb.ToString();
        }
    }
}
