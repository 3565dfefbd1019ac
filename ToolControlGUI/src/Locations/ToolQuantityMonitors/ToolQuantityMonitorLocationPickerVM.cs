/*
 * Location picker used when adding a monitor for a master tool. It builds the tree from the
 * current location's id and gives the base a per-node check of the employee's
 * EditAvailableMasterTools permission. The title reads Select: Location.
 */
using System;
using ToolControlDatabase.Update;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class ToolQuantityMonitorLocationPickerVM : LocationTreePickerOverlayVM
    {
        public ToolQuantityMonitorLocationPickerVM(IDisplayManagerInfo info, int? initialSelectedId, Action<LocationTreeDisplay> callback)
            : base(info,
                db => db.GetLocationTreeDisplay(info.CurrentLocation.Id),
                (db, nodeId) => db.PermissionCheck(info.CurrentEmployee.Id, nodeId, 
                    Permissions.EditAvailableMasterTools),
                GUIStrings.Select + ": " + GUIStrings.Location, initialSelectedId, callback)
        {
        }
    }
}
