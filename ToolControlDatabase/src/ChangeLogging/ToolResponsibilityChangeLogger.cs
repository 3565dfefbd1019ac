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
/// responsibility updates in the WcfToolResponsibilityUpdate. Tis logger is different as the Tool.HomeLocationID
/// is not part of the update in the same way as any other change, thus a special structure is needed for effective
/// logging.
/// </summary>
namespace ToolControlDatabase.ChangeLogging
{
  public static class ToolResponsibilityChangeLogger
  {
    public static List<WcfEventLog> LogChanges(this WcfToolResponsibilityUpdate update, List<WcfTool> oldTools, int newToolHomeId, LogInfo info)
    {
      LocationTreeDb treeDb = new LocationTreeDb(info.DbConnection);

      // Parent locations are looked up once per distinct old home location, not once per tool; for
      // example ten tools sharing two homes cost two lookups.
      Dictionary<int, int> locationParents = oldTools.Select(t => t.HomeLocationID).Distinct().ToDictionary(id => id, id => treeDb.GetParentLocationLoggingForLocationId(id));
      var newToolHomeParentId = treeDb.GetParentLocationLoggingForLocationId(newToolHomeId);

      // First throws if an id in the update is not among the old tools, so the caller must pass
      // every tool named in the update.
      return
        update.ToolIds.Select
        (
          id => oldTools.First(t => t.ID == id)
        ).Select
        (
          t => ToolControlOperations.EventLog.DbChange.ToolLogBuilder.HomeLocationChanged
          (
            info.LogTime,
            info.EmployeeId,
            t.ID,
            t.HomeLocationID,
            locationParents[t.HomeLocationID],
            newToolHomeId,
            newToolHomeParentId
          )
        ).ToList();
    }
  }
}
