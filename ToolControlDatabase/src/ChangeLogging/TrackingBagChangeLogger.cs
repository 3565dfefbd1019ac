using System.Collections.Generic;

using ToolControlSystem.Wcf;
using ToolControlOperations.EventLog.DbChange;

/// <summary>
/// The responsiblity of this logger is to create a list of the WcfEventLog items that correspond to adding a bag, 
/// or deleting a bag from the Tool Control system.
/// </summary>
namespace ToolControlDatabase.ChangeLogging
{
  public static class TrackingBagChangeLogger
  {
    /// <summary>
    /// Always exactly one entry, deleted or added according to the flag.
    /// </summary>
    public static List<WcfEventLog> LogChanges(
      this WcfTrackingBag update, bool isDeleting,
      LogInfo info
    )
    {
      List<WcfEventLog> logs = new List<WcfEventLog>();

      if (isDeleting)
      {
        logs.Add(
          TrackingBagLogBuilder.DeletedByUser(
            info.LogTime,
            info.EmployeeId,
            update.Id,
            update.Tag
          )
        );
      }
      else // INSERTING
      {
        logs.Add(
          TrackingBagLogBuilder.AddedByUser(
            info.LogTime,
            info.EmployeeId,
            update.Id,
            update.Tag
          )
        );
      }

      return logs;
    }
  }
}
