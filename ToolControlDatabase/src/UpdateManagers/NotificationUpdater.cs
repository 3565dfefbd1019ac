/*
 * Adds, updates or deletes the notification that matches an update's source and destination.
 * ManageUpdate first looks up the existing record and keeps it in mPreviousItem. GetPreviousInfo
 * and LogChanges read that field, so they only see the old state after ManageUpdate has run.
 * Validation is passed to WcfNotificationUpdateValidator with the same identity flag that
 * NotificationsDb receives.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
   public class NotificationUpdater : IDbUpdateManager
   {
      public ConditionLocations ConditionLocation { get; } = ConditionLocations.NotificationUpdater;
      private WcfNotificationUpdate mUpdate;
      private WcfNotificationUpdate mPreviousItem;
      private bool mUseDbIdentity;
      private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
      /// <summary>
      /// useDbIdentity is passed unchanged to both NotificationsDb and the validator.
      /// </summary>
      public NotificationUpdater(WcfNotificationUpdate update, bool useDbIdentity = false)
      {
         mUpdate = update;
         mUseDbIdentity = useDbIdentity;
      }
      public List<WcfEventLog> RecordedEvents => mRecordedEvents;

      public string GetPreviousInfo()
      {
         return mPreviousItem?.LogInfo() ?? "(Empty)";
      }
      public string GetUpdateInfo()
      {
         return mUpdate?.LogInfo() ?? "(Empty)";
      }
      public string GetUpdateType()
      {
         return "NotificationUpdater";
      }
      /// <summary>
      /// This passes the new and previous items together, so it must come after ManageUpdate has
      /// filled mPreviousItem.
      /// </summary>
      public List<WcfEventLog> LogChanges(LogInfo logInfo)
      {
         // Uses Log Info to record changes
         return NotificationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
      }
      public void ManageUpdate(LogInfo logInfo)
      {
         NotificationsDb notificationDb = new NotificationsDb(logInfo.DbConnection, mUseDbIdentity);
         // The existing record found by this lookup decides the branch: none means add, found with
         // Delete set means delete, otherwise update.
         mPreviousItem = notificationDb.GetForSourceAndDestination(mUpdate);
         if (mPreviousItem == null)
         {
            if (mUpdate.Delete)
            {
               // A delete request with nothing stored for the pair is an error rather than a
               // silent no-op. The message names only the source location.
               throw new System.ArgumentException(string.Format("Cannot delete non-existing notifications at source location id {0}", mUpdate.SourceLocationId));
            }
            notificationDb.Add(mUpdate);
         }
         else
         {
            if (mUpdate.Delete)
            {
               notificationDb.DeleteForSourceAndDestination(mUpdate);
            }
            else
            {
               notificationDb.Update(mUpdate);
            }
         }
      }
      public List<ValidationError> Validate(LogInfo logInfo)
      {
         return WcfNotificationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
      }
   }
}
