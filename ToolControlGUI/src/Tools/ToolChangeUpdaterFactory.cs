using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.UpdateManagers;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public static class ToolChangeUpdaterFactory
    {
        public static void ExecuteUpdater(IDisplayManagerInfo info, WcfToolChangeUpdate update, 
            int deviceLocationId, int? localLocationId = null)
        {
            var updater = GetUpdater(info, new List<WcfToolChangeUpdate> {update}, deviceLocationId, localLocationId);
            updater.Invoke();
        }

        public static void ExecuteUpdater(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates,
            int deviceLocationId, int? localLocationId = null)
        {
            var updater = GetUpdater(info, updates, deviceLocationId, localLocationId);
            updater.Invoke();
        }

        private static Action GetUpdater(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates, 
            int deviceLocationId, int? localLocationId = null)
        {
            // A null localLocationId never equals the device id, so the default is a remote update
            // through the service.
            if (localLocationId == deviceLocationId)
                return () => { new ToolChangeLocalUpdater(updates, info.EventInfo, info.UserDefinedFieldCache)
                    .Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString); };

            // The action is built here and run by the caller, so nothing is written before Invoke.
            return () => { new ToolChangeRemoteUpdater(updates, deviceLocationId).Execute(info); };
        }

        /// <summary>
        /// This method will check to see if any of the updates is deactivating a kit child. If it is, it will 
        /// add the other kit children to the update operation. It means that if one kit child is deactivated,
        /// the entire kit is deactivated. And it mutates the list of updates.
        /// </summary>
        public static void CheckUpdatesForDeactivatingKitChildren(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates)
        {
            // Opens its own connection only to read parent and child links.
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                var pcGetter = new WcfToolsParentChildGetter(dbConnection, null, null);
                //	This linq query works off a copy (ToList) of the item into which I add the missing paren update. Normally this is bad
                foreach (var origUpdate in updates.ToList())
                {
                    if (origUpdate.ToolChange == null)
                        continue;
                    WcfTool tool = origUpdate.ToolChange;
                    if (!tool.Deactivated || tool.ParentToolID == null)
                        continue;

                    int parentId = tool.ParentToolID.Value;
                    // Finds the parent's update by its id, also one added here for an earlier child.
                    var parentUpdate = updates.FirstOrDefault(x => x.Id == parentId);
                    if (parentUpdate == null)
                    {
                        // A parent update without a tool change is added, so only its kit list
                        // changes.
                        parentUpdate = new WcfToolChangeUpdate(parentId, tool: null);
                        updates.Add(parentUpdate);
                    }
                    else if (parentUpdate.ToolChange != null && parentUpdate.ToolChange.Deactivated)
                        continue;

                    // Later children of the same parent filter the kit list already stored, so
                    // with two deactivated children both are removed, not only the last one.
                    parentUpdate.KitTools = (parentUpdate.KitTools?.ToList() ?? pcGetter.FilterByParentId(parentId)).Where(x => x.ChildId != tool.ID).ToArray();
                }
            }
        }
    }
}
