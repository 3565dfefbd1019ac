/*
 * Contract for an object that applies a logged change, describes it as type, new and previous info
 * text, validates it, and sends it to the service.
 */
using System.Data.Common;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlDatabase.ChangeLogging;
using Microsoft.Practices.Composite.Events;
using ToolControlSystem;

namespace ToolControlGUI.Shared
{
    public interface IGuiUpdaterManager
    {
        /// <summary>
        /// saveEventLogs defaults to false, so callers that leave it out do not ask for event logs
        /// to be saved.
        /// </summary>
        void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs = false);

        string GetUpdateType();

        string GetUpdateInfo();

        string GetPreviousInfo();

        void SendUpdateToService(IDisplayManagerInfo info);

        List<ValidationError> Validate(LogInfo logInfo);

        void ValidateUpdate(IDisplayManagerInfo info);

        /// <summary>
        /// Overload that validates against a database connection string instead of display-manager
        /// info.
        /// </summary>
        void ValidateUpdate(DbConnectionStringBuilder dbConnectionString);

        ConditionLocations ConditionLocation { get; }
    }
}
