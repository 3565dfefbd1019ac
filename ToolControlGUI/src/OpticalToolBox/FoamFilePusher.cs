/*
 * Sets up a foam file transfer by giving BaseFilePusher a FoamFile request tagged with the drawer
 * index and serial number, plus the local file path and the stream service.
 */
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.OpticalToolBox
{
    public class FoamFilePusher : BaseFilePusher
    {
        public FoamFilePusher(string filePath, int drawer, string serialNumber, IFileStreamService streamInterface) : base(new WcfFileTransferRequest()
        {
            Type = FileTypes.FoamFile,
            TypeIndex = drawer,
            SerialNumber = serialNumber
        }, filePath, streamInterface)
        {
        }
    }
}
