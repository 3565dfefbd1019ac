/*
 * Records file transfer requests in the database, turning a log-file request into one request per
 * log file found in its time range. ManageUpdate expands the stored request, keeps the result in
 * ProcessedUpdates and adds each entry through FileTransferRequestDb, so ProcessedUpdates stays
 * null until ManageUpdate has run. Validate and LogChanges add nothing of their own beyond calling
 * the request's Validate.
 */
using System;
using System.Collections.Generic;

using System.IO;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
   /// <summary>
   /// This updates notification for transfer of files from one location to another.
   /// </summary>
   public class FileTransferRequestUpdater : IDbUpdateManager
   {
      /// <summary>
      /// Only Log requests are split. Any other type comes back as a one-item list holding the same
      /// request object, not a copy.
      /// </summary>
      public static List<WcfFileTransferRequest> ExpandFileTransferRequest(WcfFileTransferRequest request)
      {
         List<WcfFileTransferRequest> retVal = new List<WcfFileTransferRequest>();

         if (request.Type == FileTypes.Log)
         {
            List<FileInfo> logFiles = Log.GetRangeOfLogs(request.StartTime, request.EndTime);

            // An empty range throws instead of returning an empty list, so ManageUpdate stops
            // before anything is added.
            if (logFiles.Count == 0)
               throw new ToolControlException(new ConditionInfo(ConditionCodes.FileDoesNotExist, ConditionLocations.FileTransferRequestUpdater, $"no log files from {request.StartTime} to {request.EndTime}"));

            for (int i = 0; i < logFiles.Count; i++)
            {
               // TypeIndex counts down from the end of the list: with three files, the entries get
               // 2, 1 and 0, so the last file returned by GetRangeOfLogs gets 0.
               retVal.Add(new WcfFileTransferRequest
               {
                  Type = request.Type,
                  FileName = logFiles[i].Name,
                  TypeIndex = logFiles.Count - i - 1,
                  StartTime = request.StartTime,
                  EndTime = request.EndTime,
                  SerialNumber = request.SerialNumber
               });
            }
         }

         else
            retVal.Add(request);

         return retVal;
      }

      public ConditionLocations ConditionLocation { get; } = ConditionLocations.FileTransferRequestUpdater;
      private readonly WcfFileTransferRequest mUpdate;

      public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
      public List<WcfFileTransferRequest> ProcessedUpdates { get; private set; }

      public FileTransferRequestUpdater(WcfFileTransferRequest update)
      {
         mUpdate = update;

      }

      public string GetUpdateType()
      {
         return "FileTransferRequestUpdater";
      }
      public string GetUpdateInfo()
      {
         // The null check lets this describe an updater built with no request.
         return mUpdate?.LogInfo() ?? "(Empty)";
      }
      public string GetPreviousInfo()
      {
         return "(Empty)";
      }
      public List<WcfEventLog> LogChanges(LogInfo logInfo)
      {

         return new List<WcfEventLog>();
      }
      public List<ValidationError> Validate(LogInfo logInfo)
      {
         // The returned list is empty whatever the request's own Validate does, because its result
         // is not used here.
         mUpdate.Validate();
         return new List<ValidationError>(0);
      }
      public void ManageUpdate(LogInfo logInfo)
      {
         ProcessedUpdates = ExpandFileTransferRequest(mUpdate);

         FileTransferRequestDb fileTransferDb = new FileTransferRequestDb(logInfo.DbConnection);
         ProcessedUpdates.ForEach(pu => { fileTransferDb.Add(pu); });
      }
   }
}
