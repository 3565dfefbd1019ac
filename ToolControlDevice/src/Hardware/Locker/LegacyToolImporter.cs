/*
 * Turns each tool in a legacy data set into a new-tool change placed at the device's own location.
 * It then applies all the changes in one local update under the current employee and returns a
 * summary with the count. Each master record is named after the tool name, or after the part
 * number when the name is blank.
 */
using MigrationLegacy.LegacyClasses;
using System.Collections.Generic;
using System.ServiceModel;
using ToolControlDatabase;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    public static class LegacyToolImporter
    {
        #region Methods
        public static string ImportTrainingData(LegacyData legacyData, IDeviceInfo info)
        {
            // Every imported tool gets the Durable issue behavior.
            var behavior = IssueBehavior.Durable;
            var changes = new List<WcfToolChangeUpdate>();
            foreach (var tool in legacyData.ToolList)
            {
                var genericData = new WcfNewToolMasterInfo(-1, tool.PartNumber, (string.IsNullOrWhiteSpace(tool.ToolName) ? tool.PartNumber : tool.ToolName), -1, behavior, null);
                var changeTool = new WcfTool(-1, false, -1, -1, info.DeviceLocation.Id, info.DeviceLocation.Id, default(int?), default(int?), null, null, tool.UserDefined01, tool.UserDefined02, 1, default(decimal?), default(int?), tool.Tag);
                changes.Add(new WcfToolChangeUpdate(-1, changeTool, null, null, null, genericData, null, null, default(int?)));
            }

            new ToolChangeLocalUpdater(changes, info.EventInfo, info.UserDefinedFieldCache).Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString, true);

            // An empty ToolList still runs the updater and reports a count of 0.
            return $"{GUIStrings.Import}: {changes.Count} {GUIStrings.Tools}";
        }


        #endregion

    }
}
