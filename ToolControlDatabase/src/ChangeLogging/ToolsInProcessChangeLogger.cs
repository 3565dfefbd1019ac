/*
 * Builds one event log entry per tool-in-process record for a single process step. The private
 * LogChanges first loads personal tools, employee home locations, tools, parent logging ids for
 * locations, and tag text into dictionaries, using the connection in LogInfo. It then walks the
 * records and passes those values, with the step's action, to ToolsInProcessLogBuilder. Each
 * public LogChanges_* method only chooses which ToolsInProcessLogBuilder step to pass.
 */
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

using ToolControlOperations.EventLog.DbChange;

using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

/// <summary>
/// The responsiblity of this class is to create the necessary logging objects for any tools in the processs during an
/// update. The necessary information for each log can be retreived from the tool-in-process itself, the employee, and
/// the personal tool & tool objects.
/// </summary>
namespace ToolControlDatabase.ChangeLogging
{
  public static class ToolsInProcessChangeLogger
  {
    /// <summary>
    /// The action is the builder method for the step and is passed through unchanged for every
    /// record.
    /// </summary>
    private static List<WcfEventLog> LogChanges(this List<WcfToolInProcess> tips, LogActions action, LogInfo info)
    {
      WcfPersonalToolGetter personalToolGetter = new WcfPersonalToolGetter(info.DbConnection);
      var personalTools = tips.Where(tip => tip.PersonalToolID != null).Select(tip => tip.PersonalToolID.Value).ToDictionary
      (
        id => id, id => personalToolGetter.GetByPrimaryKey(id)
      );

      WcfEmployeeGetter empGetter = new WcfEmployeeGetter(info.DbConnection);
      // The keys are the originators plus the owners of the personal tools. Distinct keeps
      // ToDictionary from meeting a repeated key, and each value is only the employee's home
      // location id.
      var employees = tips.Select(tip => tip.OriginatorID).Concat(personalTools.Select(pt => pt.Value.OwnerId)).Distinct().ToDictionary
      (
        id => id, id => empGetter.GetByPrimaryKey(id).HomeLocationId
      );


      WcfToolGetter toolGetter = new WcfToolGetter(info.DbConnection);
      var tools = tips.Where(tip => tip.ToolID != null).Select(tip => tip.ToolID.Value).ToDictionary
      (
        id => id, id =>  toolGetter.GetByPrimaryKey(id)
      );

      LocationTreeDb treeDb = new LocationTreeDb(info.DbConnection);
      // The keys are the record locations plus the tools' home locations, and the values are their
      // parent logging ids. Because of this, both lookups in the loop find their key whenever a
      // tool exists.
      var locations = tips.Select(tip => tip.LocationId).Concat(tools.Select(tl => tl.Value.HomeLocationID)).Distinct().ToDictionary
      (
        id => id, id => treeDb.GetParentLocationLoggingForLocationId(id)
      );

      TagDb tagDb = new TagDb(info.DbConnection);
      // A tracking id with no tag row maps to null, so the entry is logged without a tag.
      var tags = tips.Where
      (
        tip => tip.TrackingID != null
      ).Select(tip => tip.TrackingID.Value).Distinct().ToDictionary
      (
        id => id, id =>  tagDb.GetByTrackingId(id)?.Tag
      );

      List<WcfEventLog> logs = new List<WcfEventLog>();
      foreach (var tip in tips)
      {
        // A null id is looked up as -1, which matches no key and leaves personalTool null.
        personalTools.TryGetValue(tip.PersonalToolID ?? -1, out var personalTool);

        tools.TryGetValue(tip.ToolID ?? -1, out var tl);
        // toolHSParentId stays null when the record has no tool. This sends the parent lookup
        // below to the personal tool owner's home location.
        int? toolHSParentId = null;
        if (tl != null)
        {
          locations.TryGetValue(tl.HomeLocationID, out var val);
          toolHSParentId = val;
        }

        tags.TryGetValue(tip.TrackingID ?? -1, out var tag);

        // Each record needs a ToolID or a PersonalToolID. Without a tool, personalTool supplies
        // the owner whose home location and its parent are logged. With neither, personalTool is
        // null and reading OwnerId fails.
        logs.Add
        (
          ToolsInProcessLogBuilder.LogBuilder
          (
            action,
            info.LogTime,
            tip.OriginatorID,
            employees[tip.OriginatorID],
            tip.ToolID,
            tip.PersonalToolID,
            tl?.DeviceLocationID,
            tl?.HomeLocationID ?? employees[personalTool.OwnerId], // This will only trigger if the tip doesn't have a tool
            toolHSParentId ?? treeDb.GetParentLocationLoggingForLocationId(employees[personalTool.OwnerId]),
            tip.RespEmpId,
            tip.LocationId,
            locations[tip.LocationId],
            tag
          )
        );
      }
      return logs;
    }

    /// <summary>
    /// For example, LogChanges_DroppedOff on three records returns three entries built by
    /// ToolsInProcessLogBuilder.DroppedOff.
    /// </summary>
    public static List<WcfEventLog> LogChanges_DroppedOff(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.DroppedOff, info);
    }

    public static List<WcfEventLog> LogChanges_PickedUp(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.PickedUp, info);
    }

    public static List<WcfEventLog> LogChanges_Delivering(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.Delivering, info);
    }

    public static List<WcfEventLog> LogChanges_WaitingToBeReceived(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.WaitingToBeReceived, info);
    }

    public static List<WcfEventLog> LogChanges_Received(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.Received, info);
    }

    public static List<WcfEventLog> LogChanges_Confirmed(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.Confirmed, info);
    }

    public static List<WcfEventLog> LogChanges_NotConfirmed(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.NotConfirmed, info);
    }

    public static List<WcfEventLog> LogChanges_Completed(this List<WcfToolInProcess> tips, LogInfo info)
    {
      return LogChanges(tips, ToolsInProcessLogBuilder.Completed, info);
    }
  }
}
