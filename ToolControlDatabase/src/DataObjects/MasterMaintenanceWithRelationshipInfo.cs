/*
 * Pairs a master maintenance record with a flag telling whether maintenances exist for it. LogInfo
 * writes the record's own log text and then appends the flag, so MasterMaintenance must be set
 * first.
 */
using System.Linq;
using System.Text;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.DataObjects
{
    public class MasterMaintenanceWithRelationshipInfo : ILoggable
    {
        public WcfMasterMaintenance MasterMaintenance { get; set; }
        public bool HasMaintenances { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MasterMaintenance.LogInfo());
            sb.Append($"{nameof(HasMaintenances)} = {HasMaintenances}; ");
            return sb.ToString();
        }
    }
}
