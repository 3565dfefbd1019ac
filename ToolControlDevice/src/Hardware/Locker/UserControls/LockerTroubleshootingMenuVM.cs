using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// The locker's troubleshooting menu: the lock diagnostics and the RFID antenna test, both
    /// needing maintenance permission.
    /// </summary>
    public class LockerTroubleshootingMenuVM : AbstractMenuVM
    {
        public LockerTroubleshootingMenuVM(IDeviceInfo info, ILockerHAL hal) : base(info, GUIStrings.Troubleshooting)
        {
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(info, $"{GUIStrings.Lock}: {GUIStrings.Diagnostics}",
                        Permissions.Maintenance, ConditionLocations.LockDiagnostics,
                        (Action<object> cb) => new LockDiagnosticsVM(info, hal, cb)));

            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(info, EnumStrings.LogActions_RfidAntennaTest,
                        Permissions.Maintenance, ConditionLocations.LockerAntennaTest_Start,
                        (Action<object> cb) => new AntennaTestVM(info, hal, cb)));

            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }
    }
}
