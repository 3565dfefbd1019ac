/*
 * File categories a file picker can be opened for, from any file to badge-format files.
 */
namespace ToolControlGUI.Shared.FileManagement
{
    public enum FilePickerTypes
    {
        All,
        Image,
        Spreadsheet,
        License,
        SoftwareUpdate,
        Diagnostics,
        FoamFile,
        LegacyDeviceImportData,
        LegacyServiceImportData,
        RfIdeasBadgeFormatFile
    }
}
