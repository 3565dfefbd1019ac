using System.Collections.Generic;
using System.Transactions;

using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;

/// <summary>
/// The responsiblity of this logger is to log the changes to a tool. The logger will add a representation of
/// any changes that are in the database changes but not in the active changes. The logger will also represent
/// any changes that are in the active changes but not currently in the database. Either group can be all-new.
/// This logger will always check the existing changes as it only makes sense to log a change on an item that is
/// in the database to begin with
/// </summary>
namespace ToolControlDatabase.ChangeLogging
{
  public static class ToolQuantityMonitorLogger
  {
    /// <summary>
    /// Emits at most four entries, one per limit that differs, each carrying the old and new value
    /// and the same time, employee, tool and location.
    /// </summary>
    public static List<WcfEventLog> LogChanges(
      this WcfToolQuantityMonitor update,
      WcfToolQuantityMonitor old,
      int parentSourceId,
      LogInfo info
    )
    {
      List<WcfEventLog> logs = new List<WcfEventLog>();

      // Lifted comparison: a null old record compares each limit against null, so a new monitor
      // logs every limit that has a value, and a limit set to null counts as a change.
      if (update.Minimum != old?.Minimum)
      {
        logs.Add(
          ToolQuantityMonitorLogBuilder.MinimumChanged(
            info.LogTime,
            info.EmployeeId,
            update.MasterToolID,
            update.LocationID,
            parentSourceId,
            old?.Minimum,
            update.Minimum
          )
        );
      }

      if (update.Maximum != old?.Maximum)
      {
        logs.Add(
          ToolQuantityMonitorLogBuilder.MaximumChanged(
            info.LogTime,
            info.EmployeeId,
            update.MasterToolID,
            update.LocationID,
            parentSourceId,
            old?.Maximum,
            update.Maximum
          )
        );
      }

      if (update.ReorderPoint != old?.ReorderPoint)
      {
        logs.Add(
          ToolQuantityMonitorLogBuilder.ReorderPointChanged(
            info.LogTime,
            info.EmployeeId,
            update.MasterToolID,
            update.LocationID,
            parentSourceId,
            old?.ReorderPoint,
            update.ReorderPoint
          )
        );
      }

      if (update.ReorderQuantity != old?.ReorderQuantity)
      {
        logs.Add(
          ToolQuantityMonitorLogBuilder.ReorderQuantityChanged(
            info.LogTime,
            info.EmployeeId,
            update.MasterToolID,
            update.LocationID,
            parentSourceId,
            old?.ReorderQuantity,
            update.ReorderQuantity
          )
        );
      }

      return logs;
    }
  }
}
