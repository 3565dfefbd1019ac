using System.IO;
using Common;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.FileManagement
{
    public class DeviceKeyGetter
    {
        private const FileTypes mType = FileTypes.DeviceKey;

        public static void DownloadFromService(IFileStreamService streamInterface)
        {
            try
            {
                if (File.Exists(GetFilePath()))
                {
                    Log.Write("Already exists");
                }
                else
                {
                    Log.Write("Downloading");
                    ServiceInterface.DeviceFileTransferrer.PerformFileTransferRequest(GetRequest(true), streamInterface, null);
                }
            }
            catch (ToolControlException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.FailedToReceiveDeviceKey));
            }
        }

        public static void Delete()
        {
            try
            {
                File.Delete(GetFilePath());
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.FailedToDeleteDeviceKey));
            }
        }

        private static string GetFilePath()
        {
            return new FileTypesLocator(mType, false).FullPath;
        }

        private static WcfFileTransferRequest GetRequest(bool downloadFromService = false)
        {
            return new WcfFileTransferRequest { Type = mType, DownloadFromService = downloadFromService };
        }
    }
}
