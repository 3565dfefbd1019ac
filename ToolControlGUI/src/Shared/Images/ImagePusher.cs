using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.Images
{
    /// <summary>
    /// Sends a new image of an employee, a tool template or a verification to the service, under
    /// the file type and id its image getter asks for.
    /// </summary>
    public class ImagePusher : BaseFilePusher
    {
        public ImagePusher(WcfEmployee employee, string filePath, IFileStreamService streamInterface)
            : base(MakeRequest(FileTypes.EmployeeImage, employee.Id), filePath, streamInterface)
        {
        }

        public ImagePusher(WcfMasterTool masterTool, string filePath, IFileStreamService streamInterface)
            : base(MakeRequest(FileTypes.InventoryImage, masterTool.Id), filePath, streamInterface)
        {
        }

        public ImagePusher(WcfVerification verification, string filePath, IFileStreamService streamInterface)
            : base(MakeRequest(FileTypes.VerificationImage, verification.Id), filePath, streamInterface)
        {
        }

        private static WcfFileTransferRequest MakeRequest(FileTypes type, int id)
        {
            return new WcfFileTransferRequest
            {
                Type = type,
                TypeIndex = id
            };
        }
    }
}
