/*
 * Tool display used for durable tools. It forwards every constructor argument, including pocket
 * and compartment, unchanged to ToolDisplay and adds no state or behavior of its own. All
 * formatting, status handling and update logic comes from the base class.
 */
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    public class DurableDisplay : ToolDisplay
    {
        /// <summary>
        /// The optional arguments default to null, so callers can leave out issue, maintenance,
        /// kit, pocket and compartment data.
        /// </summary>
        public DurableDisplay(
            WcfTool tool,
            WcfMasterTool masterTool,
            WcfLocation homeLocation,
            string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses,
            StatusTypeSupportedDevices toolType,
            ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null,
            WcfUnit issueUnit = null,
            IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null,
            WcfPocket pocket = null,
            WcfCompartment compartment = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, pocket, compartment)
        {
        }
    }
}
