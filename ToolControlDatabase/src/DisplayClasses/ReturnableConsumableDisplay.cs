/*
 * Tool display for consumables that can be returned. It differs from the base in two ways: the
 * available quantity is the tool's quantity minus what is about to be issued, and the in-transit
 * status is cleared before the change update is built.
 */
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    public class ReturnableConsumableDisplay : ToolDisplay
    {
        /// <summary>
        /// Offers no pocket parameter and always passes null for the pocket to the base.
        /// </summary>
        public ReturnableConsumableDisplay(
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
            WcfCompartment compartment = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, null, compartment)
        {
        }

        /// <summary>
        /// For example, quantity 10 with 3 queued to issue gives 7 available. The result can be
        /// negative if more is queued than is held.
        /// </summary>
        protected override decimal CalculateQuantityAvailable() => ToolInfo.Quantity - QuantityToIssue;

        public override WcfToolChangeUpdate WcfUpdate(System.DateTime logTime, WcfEmployee responsibleEmployee)
        {
            //Clear source devices SourceStatus after having been Documented as issued so the tool won't be available for last location checkout/transfer/return commands.
            GetToolStatusDisplay(ToolStatuses.InTransit)?.Clear();

            return base.WcfUpdate(logTime, responsibleEmployee);
        }
    }
}
