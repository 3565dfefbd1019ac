/*
 * Wraps event logs that are already built so they pass through the same IDbUpdateManager flow as
 * other updates without touching any table. ManageUpdate does nothing, Validate throws
 * NotSupportedException, and LogChanges hands back the wrapped list itself. No shown member adds
 * to RecordedEvents, and there is never a previous item.
 */
using System.Collections.Generic;
using System.Text;
using ToolControlDatabase.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class EventLogUpdater : IDbUpdateManager
    {
        #region IDbUpdateManager Members
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.EventLogUpdater;

        private List<WcfEventLog> mUpdate;

        public EventLogUpdater(List<WcfEventLog> update)
        {
            mUpdate = update;
        }

        /// <summary>
        /// Wraps the single event in a one-element list.
        /// </summary>
        public EventLogUpdater(WcfEventLog update)
        {
            mUpdate = new List<WcfEventLog>
            {
                update
            };
        }

        /// <summary>
        /// Used for debugging and tracing
        /// </summary>
        /// <returns></returns>
        public string GetUpdateType()
        {
            return nameof(EventLogUpdater);
        }

        public string GetUpdateInfo()
        {
            // mUpdate is null only when the list constructor was given null; otherwise each
            // event's LogInfo goes on its own line.
            if (mUpdate != null)
            {
                StringBuilder updateInfo = new StringBuilder();
                mUpdate.ForEach(l => updateInfo.AppendLine(l.LogInfo()));
                return updateInfo.ToString();
            }
            return "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return mUpdate;
        }

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
        public List<WcfEventLog> RecordedEvents
        {
            get
            {
                return mRecordedEvents;
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            throw new System.NotSupportedException();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
        }
        #endregion
    }
}
