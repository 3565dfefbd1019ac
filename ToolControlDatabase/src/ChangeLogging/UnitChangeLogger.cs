using System.Collections.Generic;

using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;

/// <summary>
/// The responsiblity of this logger is to create a list of the WcfEventLog items that correspond to any
/// changes made to the Unit objects of an update. In the case of Unit objects, there can really only
/// be three possible changes: Added, Deleted, and Name Change.
/// </summary>
namespace ToolControlDatabase.ChangeLogging
{
  public static class UnitChangeLogger
  {
    public static List<WcfEventLog> LogChanges(this WcfUnit update, WcfUnit old, LogInfo info)
    {
      List<WcfEventLog> logs = new List<WcfEventLog>();

      // A null old record means a new unit: one Added entry per active language string. A unit
      // without custom text logs nothing.
      if (old == null)
      {
        if (update.CustomText != null)
        {
          // New Unit, Added CustomText
          var changes = CustomTextChangeLogger.LogActiveStrings(update.CustomText);
          foreach (var change in changes)
          {
            logs.Add(
              UnitLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, change.Language, change.NewText)
            );
          }
        }
      }
      else if (update.Delete)
      {
        if (old.CustomText != null)
        {
          // Deleted Unit, Deleted CustomText
          var changes = CustomTextChangeLogger.LogActiveStrings(old.CustomText);
          foreach (var change in changes)
          {
            logs.Add(
              UnitLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, change.Language, change.NewText)
            );
          }
        }
      }

      // There are no other possibilities

      return logs;
    }
  }
}
