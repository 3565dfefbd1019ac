using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DataObjects
{
    public class MasterToolWithRelationshipInfo : ILoggable
    {
        public WcfMasterTool MasterTool { get; set; }
        public List<WcfMasterMaintenance> MasterMaintenances { get; set; }
        public List<WcfMasterToolParentChild> KitParents { get; set; }
        public List<WcfMasterToolParentChild> KitTemplate { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MasterTool.LogInfo());
            sb.Append("MasterMaintenances = " + string.Join(",", MasterMaintenances.Select(m => m.Id)) + "; ");
            sb.Append("KitParents = " + string.Join(",", KitParents.Select(k => k.ParentId)) + "; ");
            sb.Append("KitTemplate = " + string.Join(",", KitTemplate.Select(k => k.ChildId)) + "; ");
            return sb.ToString();
        }
    }
}
