/*
 * Which input device or dialog a user scan came from.
 */
namespace ToolControlGUI.HardwareInterfaces
{
    public enum UserScanSources
    {
        RfIdeasBadgeReader,
        BadgeReaderSecondary,
        Keyboard,
        Zebra,
        OneScan,
        BarCode,
        ValidatedDialog,
        KeyPad
    }
}
