/*
 * Monitor editor for a selected master tool. The id given to ChangeSelection is a master tool id,
 * and items come from DbSyncer for the current location and that tool. Add asks the user to pick a
 * location. The master tool columns are hidden because every row shares the same tool.
 */
using System.Collections.Generic;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class MasterToolQuantityMonitorEditorVM : AbstractToolQuantityMonitorEditorVM
    {
        private int mMasterToolId;
        public override bool ShowMasterToolColumns { get; } = false;
        public MasterToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info) { }
        protected override List<WcfToolQuantityMonitor> GetItems(int id)
        {
            // Without a stream interface, no sync is attempted and the grid gets an empty list.
            return mInfo.StreamInterface == null ? new List<WcfToolQuantityMonitor>() : new DbSyncer(mInfo).SyncToolQuantityMonitors(mInfo.CurrentLocation.Id, id);
        }
        public override void ChangeSelection(int id, bool[] permissions)
        {
            mMasterToolId = id;
            base.ChangeSelection(id, permissions);
        }
        public override void CreateNew(int locationId, bool[] permissions)
        {
            mMasterToolId = -1;
            base.CreateNew(locationId, permissions);
        }
        protected override void AddCommandExecute()
        {
            new ToolQuantityMonitorLocationPickerVM(mInfo, mInfo.CurrentLocation.Id, x => OnNewSelectionPicked(x?.Id, mMasterToolId)).Launch();
        }
        /// <summary>
        /// Unlike the location editor, this checks the permission without a location id. The
        /// location picker then receives its own per-location check of the same permission.
        /// </summary>
        protected override bool AddCommandCanExecute()
        {
            if(mMasterToolId == -1)
                return false;
            using(var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var db = new LocationTreeDb(conn);
                return db.PermissionCheck(mInfo.CurrentEmployee.Id, Permissions.EditAvailableMasterTools);
            }
        }
    }
}
