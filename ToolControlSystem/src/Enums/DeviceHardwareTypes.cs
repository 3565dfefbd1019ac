/*
 * TypeDescriptor hands out LocalizedEnumConverter for this enum. Members count up from 0 in order,
 * so Unrecognized is 0 and the default, and
 * PowerToolMeasureAndPositionZPlusBoltTrackerExternalLightsColumns is 22.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum DeviceHardwareTypes
    {
        Unrecognized,
        Toolbox,
        Locker,
        RfidToolbox,
        EmulatorToolbox,
        ToolCrib,
        EmulatorLocker,
        ToolKiosk,
        EmulatorToolKiosk,
        Portal,
        EmulatorPortal,
        AdminClient,
        TC_V4_i5,
        TC_V3_i3,
        TC_V4_i3,
        TC_V3_ATOM,
        PenAndPaper,
        SM_V2,
        SM_V3,
        Portal_700CEv2,
        Chute_NoLockingMechanism,
        Drawer_NoLockingMechanism,
        PowerToolMeasureAndPositionZPlusBoltTrackerExternalLightsColumns,
    }
}
