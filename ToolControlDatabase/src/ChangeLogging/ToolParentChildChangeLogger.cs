/*
 * Compares a tool's kit parent/child links with the previous set and returns one event log entry
 * for each link that disappeared and each that appeared. Links are matched with IsMatch in both
 * directions, so a link present in both lists produces no entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;

/// <summary>
/// The responsiblity of this logger is to create a list of the WcfEventLog items that correspond to any
/// changes made to the "ToolsParentChild" objects of an update.
/// </summary>
namespace ToolControlDatabase.ChangeLogging
{
  public static class ToolParentChildChangeLogger
  {
    public static List<WcfEventLog> LogChanges(this WcfToolsParentChild[] update, WcfToolUpdate old, int toolHomeLocationId, int toolHomeParentId, LogInfo info)
    {
      // A null previous update or null KitTools becomes an empty array, so every link in the
      // update is logged as added.
      WcfToolsParentChild[] oldKitTools = old?.KitTools ?? new WcfToolsParentChild[0];

      List<WcfEventLog> logs = new List<WcfEventLog>();

      // Removed links are old links with no match in the update, and added links are update links
      // with no match in the old set. Each check scans the other list.
      var removed = oldKitTools.Where
      (
        okt => !update.Any(u => u.IsMatch(okt))
      ).ToList();

      var added = update.Where
      (
        u => !oldKitTools.Any(okt => okt.IsMatch(u))
      ).ToList();

      // One timestamp is shared by every entry in the batch.
      var time = info.LogTime;

      foreach (var ptc in removed)
      {
        // ChildId is read with .Value, so each removed or added link must carry a child id.
        logs.Add(
          ToolParentChildLogBuilder.Removed(
            time,
            info.EmployeeId,
            ptc.ParentId,
            ptc.ChildId.Value,
            ptc.LocationGenericsId, toolHomeLocationId, toolHomeParentId
          )
        );
      }

      foreach (var ptc in added)
      {
        logs.Add(
          ToolParentChildLogBuilder.Added(
            time,
            info.EmployeeId,
            ptc.ParentId,
            ptc.ChildId.Value,
            ptc.LocationGenericsId, toolHomeLocationId, toolHomeParentId
          )
        );
      }

      // Removed entries come before added ones in the returned list.
      return logs;
    }
  }
}
