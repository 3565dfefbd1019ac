/*
 * Produces event log entries for changes to user-defined field definitions and to the values
 * stored in those fields. The first LogChanges compares a definition with its previous state. It
 * logs an addition with per-language name entries, a deletion, or per-language name changes. The
 * second LogChanges walks an array of field values by position, alongside the field definitions
 * for the target table, and logs each changed value. It handles master tools only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ToolControlSystem.Wcf;
using Data = System.Data;
using ToolControlSystem.Enums;

using ToolControlDatabase.Getters;
using ToolControlDatabase.UserDefinedFields;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog.DbChange;

/// <summary>
/// The responsiblity of this logger is to create a list of the WcfEventLog items that correspond to any
/// changes made to the "UserDefinedField" objects of an update.
/// </summary>
namespace ToolControlDatabase.ChangeLogging
{
  public static class UserDefinedFieldChangeLogger
  {
    public static List<WcfEventLog> LogChanges(this WcfUserDefinedField update, WcfUserDefinedField old, LogInfo info)
    {
      List<WcfEventLog> logs = new List<WcfEventLog>();

      // A new definition is one with no previous state, not flagged for delete, and with name
      // text.
      if (old == null && !update.Delete && update.NameText != null)
      {
        var changes = CustomTextChangeLogger.LogActiveStrings(update.NameText);
        // The Added entry uses the text of the first active string. When more than one language
        // has text, every language, the first included, also gets a NameChanged entry.
        logs.Add(
          UserDefinedFieldLogBuilder.Added(
            info.LogTime, info.EmployeeId,
            update.TargetTable,
            changes.First().NewText
          )
        );
        if (changes.Count > 1)
        {
          foreach (var change in changes)
          {
            logs.Add(
              UserDefinedFieldLogBuilder.NameChanged(
                info.LogTime, info.EmployeeId,
                update.TargetTable,
                change.Language, change.OldText, change.NewText
              )
            );
          }
        }
      }

      // Deletion needs the previous state and logs the old name's ToString text.
      if (update.Delete && old != null)
      {
        logs.Add(
          UserDefinedFieldLogBuilder.Deleted(
            info.LogTime, info.EmployeeId,
            update.TargetTable,
            old.NameText.ToString()
          )
        );
      }
      else if (old != null && update.NameText != null)
      {
        // Otherwise only name text differences are logged, with one entry per language that
        // CustomTextChangeLogger.LogChanges reports.
        var changes = CustomTextChangeLogger.LogChanges(update.NameText, old.NameText);
        foreach (var change in changes)
        {
          logs.Add(
            UserDefinedFieldLogBuilder.NameChanged(
              info.LogTime, info.EmployeeId,
              update.TargetTable,
              change.Language, change.OldText, change.NewText
            )
          );
        }
      }

      return logs;
    }

    public static List<WcfEventLog> LogChanges(object[] udfUpdateValues, object[] udfOldValues, LogInfo info, UserDefinedFieldTargets targetTable, int objectId, List<WcfUserDefinedField> userDefinedFieldInfo)
    {
      List<WcfEventLog> logs = new List<WcfEventLog>();
      if (udfUpdateValues != null)
      {
        // Definitions are loaded for the target table only when the caller did not supply them.
        if (userDefinedFieldInfo == null)
        {
          WcfUserDefinedFieldGetter udfGetter = new WcfUserDefinedFieldGetter(info.DbConnection);
          userDefinedFieldInfo = udfGetter.FilterByTargetTable(targetTable);
        }

        // Values and definitions are paired by index, so definition i must describe value i. The
        // list must also be at least as long as the update array.
        for (int index = 0; index < udfUpdateValues.Length; index++)
        {
          var updateValue = udfUpdateValues[index];
          // When there is no old array, every old value counts as null.
          var oldValue = udfOldValues?[index] ?? null;

          var definition = userDefinedFieldInfo[index];

          // EqualityCheck compares the two values using the field's data type. Unchanged values
          // produce no entry.
          if (!updateValue.EqualityCheck(oldValue, definition.DataType))
          {
            string oldText, newText;
            // Date fields log short date strings. Any value that is not a DateTime, such as null,
            // logs as an empty string.
            if (definition.DataType == UserDefinedFieldDataTypes.Date)
            {
              if (oldValue is DateTime oldDate)
              {
                oldText = oldDate.ToShortDateString();
              }
              else
              {
                oldText = string.Empty;
              }
              if (updateValue is DateTime newDate)
              {
                newText = newDate.ToShortDateString();
              }
              else
              {
                newText = string.Empty;
              }
            }
            else
            {
              // Non-date values use ToString, and null stays null.
              oldText = oldValue?.ToString();
              newText = updateValue?.ToString();
            }

            switch (targetTable)
            {
              case UserDefinedFieldTargets.MasterTool:
                logs.Add(
                  MasterToolLogBuilder.UserDefinedFieldChanged(
                    info.LogTime, info.EmployeeId,
                    objectId, definition.NameText.ToString(),
                    oldText, newText
                  )
                );
                break;
              default:
                // For any target other than MasterTool, the first changed value throws, naming the
                // target.
                throw new NotImplementedException(targetTable.ToString());
            }
          }
        }
      }

      // A null update array gives an empty list without loading any definitions.
      return logs;
    }
  }
}
