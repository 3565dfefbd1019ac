using System.Linq;
using System.Text;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DataObjects
{
    public class ToolWithRelationshipInfo : ILoggable
    {
        public ToolWithRelationshipInfo(WcfTool tool, bool isIssued, bool hasStatus, bool hasMaintenances, WcfToolsParentChild parent, WcfToolsParentChild[] children)
        {
            Tool = tool;
            IsIssued = isIssued;
            HasStatus = hasStatus;
            HasMaintenances = hasMaintenances;
            Parent = parent;
            Children = children;
        }

        public WcfTool Tool { get; }
        public bool IsIssued { get; }
        public bool HasStatus { get; set; }
        public bool HasMaintenances { get; set; }
        public WcfToolsParentChild Parent { get; }
        public WcfToolsParentChild[] Children { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Tool = " + Tool.LogInfo() + "; ");
            sb.Append($"{nameof(IsIssued)} = {IsIssued}; ");
            sb.Append($"{nameof(HasStatus)} = {HasStatus}; ");
            sb.Append($"{nameof(HasMaintenances)} = {HasMaintenances}; ");
            sb.Append($"Parent = {Parent?.ParentId}; ");
            sb.Append("Children = " + string.Join(",", Children.Select(c => c.ChildId)) + "; ");
            return sb.ToString();
        }
    }
}
