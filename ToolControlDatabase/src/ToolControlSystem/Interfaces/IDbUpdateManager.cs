/*
 * Declares a database update that can validate itself, carry out the update, describe its new and
 * previous state, and produce event logs, with each step taking the same log info.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    public interface IDbUpdateManager
    {
        void ManageUpdate(LogInfo logInfo);
        ConditionLocations ConditionLocation { get; }
        string GetUpdateType();
        string GetUpdateInfo();
        string GetPreviousInfo();
        List<ValidationError> Validate(LogInfo logInfo);
        List<WcfEventLog> LogChanges(LogInfo logInfo);
        List<WcfEventLog> RecordedEvents { get; }
    }
}
