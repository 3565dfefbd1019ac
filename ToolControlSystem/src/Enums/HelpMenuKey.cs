/*
 * Nine plain members numbered 0 to 8 in order; Undefined, as 0, is the default.
 */
namespace ToolControlSystem.Enums
{
    public enum HelpMenuKey
    {
        Undefined,
        DeviceLockDiagnostics,
        DeviceToolboxDrawerConfigurationSelector,
        DeviceToolboxDrawerHeightSelector,
        DeviceJoinService,
        ColorTagEditOverlayVM,
        HelpMenu,
        Help_MainWindow,
        Help_Signature
    }
}
