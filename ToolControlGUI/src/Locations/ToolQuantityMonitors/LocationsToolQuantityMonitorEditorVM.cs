/*
 * Monitor editor for a selected location. The id given to ChangeSelection is a location id, and
 * items are loaded through DbSyncer for that location with no master tool filter. Add asks the
 * user to pick a master tool to link.
 */
using System.Collections.Generic;
using ToolControlGUI.MasterTools;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class LocationsToolQuantityMonitorEditorVM : AbstractToolQuantityMonitorEditorVM
    {
        /// <summary>
        /// Set to -1 by CreateNew, which disables Add until a location is selected.
        /// </summary>
        private int mSelectedLocationId;
        public LocationsToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info) { }
        protected override List<WcfToolQuantityMonitor> GetItems(int id)
        {
            return new DbSyncer(mInfo).SyncToolQuantityMonitors(id, null);
        }
        public override void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedLocationId = id;
            base.ChangeSelection(id, permissions);
        }
        public override void CreateNew(int locationId, bool[] permissions)
        {
            mSelectedLocationId = -1;
            base.CreateNew(locationId, permissions);
        }
        protected override void AddCommandExecute()
        {
            // If the selector returns null, the master tool id is null and OnNewSelectionPicked
            // treats it as a cancel.
            new MasterToolSelectorOverlayVM(mInfo, x => OnNewSelectionPicked(mSelectedLocationId, x?.Id)).Launch();
        }
        protected override bool AddCommandCanExecute()
        {
            if (mSelectedLocationId < 0)
            {
                return false;
            }
            return EditOrDeleteCommandCanExecute(mSelectedLocationId);
        }
    }
}
