using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
   /// <summary>
   /// The IDbUpdateManager members of the drawer training update other than ManageUpdate. The
   /// tools the training moves are changed and logged afterwards through ToolUpdatesNeeded, so this
   /// updater itself validates nothing and logs nothing.
   /// </summary>
   public partial class DeviceDrawerTrainingUpdater
   {
      public ConditionLocations ConditionLocation { get; } = ConditionLocations.DRAWER_TRAINING;

      public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

      public string GetUpdateInfo()
      {
         int added = mAddedOrUpdatedItems?.Count ?? 0;
         string removed = mRemovedItems == null ? "all" : mRemovedItems.Count.ToString();
         string sNumbers = mAddedOrUpdatedItems == null ? "" : string.Join(",", mAddedOrUpdatedItems.Select(i => i.item?.SNumber.ToString()));
         return $"Drawer {mDrawerNumber} at location {mDeviceLocationId}: {added} added or updated ({sNumbers}), {removed} removed";
      }

      public string GetPreviousInfo()
      {
         return "(Empty)";
      }

      public List<ValidationError> Validate(LogInfo logInfo)
      {
         return new List<ValidationError>();
      }

      public List<WcfEventLog> LogChanges(LogInfo logInfo)
      {
         return new List<WcfEventLog>();
      }
   }
}
