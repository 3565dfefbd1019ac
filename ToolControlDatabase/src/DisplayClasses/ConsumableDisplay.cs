/*
 * A tool display for consumables that never carries a needs-verification status. It tells the base
 * class so, and it clears any such status before building the change update.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    public class ConsumableDisplay : ToolDisplay
    {
        public ConsumableDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath, IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null, WcfCompartment compartment = null) : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, null, compartment)
        {
        }

        protected override bool CanHaveNeedsVerificationStatus => false;

        public override WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            // This runs before the base builds the update, so the update sees the cleared status.
            // The null check skips items that have no needs-verification status display.
            GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.Clear();
            return base.WcfUpdate(logTime, responsibleEmployee);
        }
    }
}
