using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FileTransfer
{
    /// <summary>
    /// Names of exported Windows event logs.
    /// </summary>
    public static class WindowsEventLogExport
    {
        /// <summary>
        /// The request's TypeIndex is the WindowsEventLogTypes value, e.g. "System.evtx".
        /// </summary>
        public static string GetBackedUpWindowsEventLogFileName(WcfFileTransferRequest fileInfo)
        {
            return $"{(WindowsEventLogTypes) fileInfo.TypeIndex}.evtx";
        }
    }
}
