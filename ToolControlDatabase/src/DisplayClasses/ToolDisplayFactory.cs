using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem.DisplayClasses;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// Factory class for creating the correct ToolDisplay.
    /// </summary>
    public static class ToolDisplayFactory
    {
        /// <summary>
        /// Create a given tool display.
        /// </summary>
        /// <param name="tool">The tool.</param>
        /// <param name="masterTool">The master tool of the tool.</param>
        /// <param name="homeLocation">The full tool home location.</param>
        /// <param name="homeLocationPath">The description of where this item lives, by walking up the location tree.</param>
        /// <param name="toolStatuses">The current tool statuses.</param>
        /// <param name="toolType">The tool type.</param>
        /// <param name="toolDisplayCache">The tool display cache.</param>
        /// <param name="issuedToolDisplay">If issued, the issued tool display.</param>
        /// <param name="issueUnit">The issue unit the tool is currently issued to.</param>
        /// <param name="toolMaintenances">The current tool maintenance.</param>
        /// <param name="kitParent">The kit parent description of the tool.</param>
        /// <param name="pocket">The pocket the tool is currently in.</param>
        /// <param name="compartment">The compartment the tool is currently in.</param>
        public static ToolDisplay CreateToolDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath, IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null, WcfPocket pocket = null, WcfCompartment compartment = null)
        {
            // Each IssueBehavior maps to one display type, and Durable and AssetDurable share
            // DurableDisplay. Any IssueBehavior value without a case here throws, so a new
            // behaviour needs a case before its tools can be shown.
            switch (masterTool.IssueBehavior)
            {
                case IssueBehavior.Consumable:
                    // The consumable displays take no pocket, so a pocket passed in is dropped for
                    // Consumable and ReturnableConsumable tools.
                    return new ConsumableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, compartment);
                case IssueBehavior.Durable:
                case IssueBehavior.Device:
                    return new DurableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, pocket, compartment);
                case IssueBehavior.Kit:
                    return new ToolParentDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, pocket, compartment);
                case IssueBehavior.ReturnableConsumable:
                    return new ReturnableConsumableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit , toolMaintenances, kitParent, compartment);
                default:
                    throw new NotImplementedException(masterTool.IssueBehavior.ToString());
            }
        }

        /// <summary>
        /// Create a given tool display.
        /// </summary>
        /// <param name="toolDisplay">The tool display.</param>
        /// <param name="toolDisplayCache">The tool display cache.</param>
        /// <param name="toolTypeOverride">The tool type to override the location-derived type.</param>
        public static ToolDisplay CreateToolDisplay(WcfToolDisplay toolDisplay, ToolDisplayCache toolDisplayCache, StatusTypeSupportedDevices? toolTypeOverride = null)
        {
            // A null Status or Maintenance stays null rather than becoming an empty sequence. The
            // override, when given, wins over the type stored on the display.
            return CreateToolDisplay(
                toolDisplay.Tool, 
                toolDisplay.MasterTool, 
                toolDisplay.HomeLocation, 
                toolDisplay.HomeLocationPath,
                toolDisplay.Status?.Select(s => new ToolStatusDisplay(s)),
                toolTypeOverride ?? toolDisplay.SupportedStatusesType,
                toolDisplayCache,
                toolDisplay.IssuedTool == null ? null : new IssuedToolDisplay(toolDisplay.IssuedTool),
                toolDisplay.IssueUnit,
                toolDisplay.Maintenance?.Select(m => new ToolMaintenanceDisplay(m, toolDisplay.MasterTool)),
                toolDisplay.KitParentDescription,
                toolDisplay.Pocket,
                toolDisplay.Compartment);
        }

        /// <summary>
        /// Create a given tool display specifically for use in the DropOff page.
        /// </summary>
        /// <param name="toolDisplay">The tool display.</param>
        /// <param name="toolDisplayCache">The tool display cache.</param>
        /// <param name="compartment">The drop off device compartment.</param>
        public static DropOffToolDisplay CreateDropOffToolDisplay(WcfToolDisplay toolDisplay, ToolDisplayCache toolDisplayCache, int? compartment = null)
        {
            // The type is always DropOffBox, whatever SupportedStatusesType the display carries.
            // The compartment comes from the drop-off device and replaces the tool's own
            // compartment.
            return new DropOffToolDisplay(
                toolDisplay.Tool,
                toolDisplay.MasterTool,
                toolDisplay.HomeLocation,
                toolDisplay.HomeLocationPath,
                toolDisplay.Status?.Select(s => new ToolStatusDisplay(s)),
                StatusTypeSupportedDevices.DropOffBox,
                toolDisplayCache,
                toolDisplay.IssuedTool == null ? null : new IssuedToolDisplay(toolDisplay.IssuedTool),
                toolDisplay.IssueUnit,
                toolDisplay.Maintenance?.Select(m => new ToolMaintenanceDisplay(m, toolDisplay.MasterTool)),
                toolDisplay.KitParentDescription,
                toolDisplay.Pocket,
                compartment
                );
        }

        /// <summary>
        /// Create a tool display for a new tool that hasn't been created yet.
        /// This is used for creating "draft" version of the new tool.
        /// </summary>
        /// <param name="dbConnectionString">The database connection string.</param>
        /// <param name="masterToolId">The new tool's master id.</param>
        /// <param name="homeLocationId">The new tool's home location id.</param>
        /// <param name="udfCache">The cached user defined fields as of the start of this session.</param>
        /// <param name="defaultTool">The default tool.</param>
        public static ToolDisplay CreateNewToolDisplay(DbConnectionStringBuilder dbConnectionString, int masterToolId, int homeLocationId, IUserDefinedFieldCacheProvider udfCache, out WcfDefaultTool defaultTool)
        {
            //defaults
            WcfMasterTool masterTool = null;
            WcfLocation homeLocation = null;
            WcfLocation deviceLocation = null;
            int deviceLocationId = -1;
            string homeLocationPath;
            ToolDisplayCache toolDisplayCache = null;

            //only current tools themselves require each tool/tool holder for their path, so don't do that here
            using (DbConnection connection = DalFactory.GetDbConnection(dbConnectionString))
            {
                // Every read below must finish inside this using block, because the connection is
                // disposed before the draft tool is built.
                connection.Open();

                // The cache shares this connection and snapshots display settings and status types
                // as of now.
                toolDisplayCache = new ToolDisplayCache(connection, udfCache);

                masterTool = new WcfMasterToolGetter(connection, udfCache).GetByPrimaryKey(masterToolId);

                //get the default tool whose PN and IB match the Master Tool info
                defaultTool = new WcfDefaultToolGetter(connection).GetByPartNumberAndIssueBehavior(masterTool.PartNumber, masterTool.IssueBehavior);

                homeLocation = new WcfLocationGetter(connection).GetByPrimaryKey(homeLocationId);

                // The device ancestor is both the draft tool's location and the upper end of the
                // home location path. For example, home 42 under device 7 gives a path from 42 up
                // to 7.
                deviceLocationId = new LocationTreeDb(connection).GetDeviceAncestorId(homeLocationId);
                deviceLocation = new WcfLocationGetter(connection).GetByPrimaryKey(deviceLocationId);
                homeLocationPath = new LocationTreeDb(connection).GetLocationPath(homeLocationId, deviceLocationId);

                if (defaultTool == null)
                {
                    //for tools that are a child of a parent, we couldn't get a default if the parent doesn't have one, and an exception would be thrown
                    //this would prevent the ManualAddTool page from being loaded and wouldn't allow the user to create a child tool in this case at all
                    //having a default of -1 on the tool doesn't appear problematic, so let the user create the tool
                    //IMPORTANT: Don't try to do a default replace of tool, because -1 isn't a real default
                    defaultTool = new WcfDefaultTool(-1, masterTool.PartNumber, masterTool.Description, masterTool.Id, masterTool.IssueBehavior);
                }
            }
            
            //the tool doesn't exist yet so we have to fill what we have in as though the Value string is what we want the auto-gen to be
            //the true auto-gen tool could be different by the time we're done and save it, but this is what we know right now
            WcfTool tool = new WcfTool(masterToolId, defaultTool.Id, deviceLocationId, homeLocationId, null, -1);

            // The status type comes from the device's location type, not the home location's.
            StatusTypeSupportedDevices toolType = deviceLocation.LocationType.GetStatusTypeSupportedDevices(false);

            // A tool that does not exist yet has no statuses, issue, maintenance, kit parent,
            // pocket or compartment, so only an empty status list is passed.
            return CreateToolDisplay(tool, masterTool, homeLocation, homeLocationPath, new List<ToolStatusDisplay>(), toolType, toolDisplayCache);
        }
    }
}
