using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
   /// <summary>
   /// Marks a device offline or online by adding or removing a DeviceOffline status on the tool
   /// tied to the device.
   /// </summary>
   public class DeviceOnlineUpdater : IDbUpdateManager
   {
      private readonly string mDeviceSerialNumber;
      private readonly bool mIsOnline;
      private readonly bool mUseDbIdentity;  // not currently used

      public ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceOnlineUpdater;
      public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

      /// <summary>
      /// Pass the update to be processed.
      /// </summary>
      /// <param name="deviceSerialNumber"> Device serial number and its online/offline status</param>
      /// <param name="isOnline"> online status of the device identified by deviceSerialNumber</param>
      public DeviceOnlineUpdater(string deviceSerialNumber, bool isOnline, bool useDbIdentity = false)
      {
         mDeviceSerialNumber = deviceSerialNumber;
         mIsOnline = isOnline;
         mUseDbIdentity = useDbIdentity;
      }

      /// <summary>
      /// Gets the type of update that will occur.
      /// </summary>
      /// <returns> </returns>
      public string GetUpdateType()
      {
         return "DeviceOnlineUpdater";
      }

      /// <summary>
      /// Gets the update description that will occur.
      /// </summary>
      public string GetUpdateInfo()
      {
         return $"Device {mDeviceSerialNumber} is {(mIsOnline ? "Online" : "Offline")}";
      }

      /// <summary>
      /// Gets the previous update description that occurred.
      /// </summary>
      /// <returns> </returns>
      public string GetPreviousInfo()
      {
         return null;
      }

      /// <summary>
      /// Validates an update.
      /// </summary>
      /// <param name="db"> Is the database connection being used to manage the update.</param>
      public List<ValidationError> Validate(LogInfo logInfo)
      {

         return new List<ValidationError>(0);
      }

      /// <summary>
      /// Creates log messages to log the changes.
      /// </summary>
      /// <param name="db"> database handler</param>
      /// <returns> </returns>
      public List<WcfEventLog> LogChanges(LogInfo logInfo)
      {

         return new List<WcfEventLog>();
      }

      /// <summary>
      /// This method manages the update.
      /// </summary>
      /// <param name="db"> Is the database connection being used to manage the update.</param>

      public void ManageUpdate(LogInfo logInfo)
      {
         ToolStatusDb statusDb = new ToolStatusDb(logInfo.DbConnection);

         // The device must exist and have a tool id, otherwise this throws.
         WcfDevice device = new WcfDeviceGetter(logInfo.DbConnection).GetByPrimaryKey(mDeviceSerialNumber);

         WcfToolStatus status = new WcfToolStatus
         {
            ToolID = device.ToolId.Value,
            StatusID = (int)ToolStatuses.DeviceOffline,
            DateApplied = logInfo.LogTime
         };

         // Going online deletes the DeviceOffline status for the device's tool.
         if (mIsOnline)
            statusDb.Delete(status);

         else
         {
            // Going offline adds the status only once, so repeated offline reports leave a single
            // entry.
            if (new WcfToolStatusGetter(logInfo.DbConnection).GetByToolIdAndStatusId(status.ToolID, status.StatusID) == null)
               statusDb.Add(status);
         }
      }
   }
}
