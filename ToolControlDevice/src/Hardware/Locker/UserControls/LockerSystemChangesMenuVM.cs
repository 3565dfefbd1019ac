/*
 * Builds the system-changes menu with a single entry for changing the service connection, and
 * shows itself as an overlay as soon as it is constructed.
 */
using System.Reflection;
using Common;
using MigrationLegacy;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public class LockerSystemChangesMenuVM : AbstractMenuVM
    {
        public LockerSystemChangesMenuVM(IDeviceInfo info, ILockerHAL lockerHwAbstractionLayer) : base(info, GUIStrings.SystemChanges)
        {
            
            // The entry is tagged with Permissions.Supervisor; its action opens a
            // JoinServiceOverlayVM for this device's serial number and passes cb along.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(info, $"{GUIStrings.Change}: {GUIStrings.ServiceConnection}", Permissions.Supervisor, ConditionLocations.Cabinet_ChangeService,
                cb => { new JoinServiceOverlayVM(info, info.Device.SerialNumber, null, cb, false); }));
            


            // Publishing here means that constructing the menu is enough to display it.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }
    }
}
