/*
 * Join worker for optical toolboxes that overrides the two file-backup steps. For drawer indexes 1
 * to 14 it takes every FileTypes value for which IsBackedUpFromOpticalToolbox is true and tags
 * each request with the joining serial number from the service join response. On restore each
 * combination is downloaded from the service; a missing file is logged as a warning and skipped,
 * and any other ToolControlException stops the restore. On backup the same combinations are queued
 * as file transfer requests in the local database.
 */
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public class OpticalToolboxJoinServiceBGW : AbstractJoinServiceBGW
    {
        public OpticalToolboxJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired) 
            : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {

        }

        protected override void DownloadFilesFromBackup(IFileStreamService streamInterface)
        {
            ReportProgress(0, $"{GUIStrings.Restore}: {GUIStrings.Files} ({GUIStrings.Drawer})");

            // Inclusive range, so with three qualifying file types this issues 14 × 3 = 42
            // download requests. The type list is rebuilt on each pass and is the same every time.
            for (int i = 1; i <= 14; i++)
            {
                var fileTypesToDownload = ((FileTypes[])System.Enum.GetValues(typeof(FileTypes)))
                    .Where(t => t.IsBackedUpFromOpticalToolbox()).ToList();

                fileTypesToDownload.ForEach(t =>
                    DownloadFileFromBackup(streamInterface, new WcfFileTransferRequest { Type = t, SerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber, TypeIndex = i, DownloadFromService = true}));
            }
        }

        private void DownloadFileFromBackup(IFileStreamService streamInterface, WcfFileTransferRequest fileInfo)
        {
            try
            {
                // Passes null for the third argument.
                DeviceFileTransferrer.PerformFileTransferRequest(fileInfo, streamInterface, null);
            }
            catch (ToolControlException ex)
            {
                if (ex.Condition.Condition == ConditionCodes.FileDoesNotExist)
                {
                    //known issue: device might not be backing up file regularly yet due to deps order, etc.
                    Log.Write(Log.Type.Warning, $"{fileInfo.Type} ({fileInfo.TypeIndex}): {ex}");
                }
                else
                {
                    // The rethrow keeps the original stack and ends the loop, so later types and
                    // indexes are not attempted.
                    throw;
                }
            }
        }

        protected override void AddFileTransferRequestsForBackups()
        {
            Log.Write("START");
            ReportProgress(0, $"{GUIStrings.Backup}: {GUIStrings.Files}");
            // Requests are added one by one on a single connection with no transaction, so a
            // failure partway leaves the earlier requests queued.
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var fileXfrReqDb = new FileTransferRequestDb(conn);

                for (int i = 1; i <= 14; i++)
                {
                    var fileTypesToQueue = ((FileTypes[])System.Enum.GetValues(typeof(FileTypes)))
                        .Where(t => t.IsBackedUpFromOpticalToolbox()).ToList();

                    fileTypesToQueue.ForEach(t =>
                        fileXfrReqDb.Add(new WcfFileTransferRequest { Type = t, SerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber, TypeIndex = i }));
                }
            }
            Log.Write("DONE");
        }
    }
}
