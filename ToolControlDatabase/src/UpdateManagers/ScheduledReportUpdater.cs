/*
 * Adds, updates or deletes one scheduled report by id. ManageUpdate reads the stored report into
 * mPreviousItem, then chooses the operation. LogChanges uses that stored report together with the
 * parent location found for the report's LocationId, so it should run after ManageUpdate. Validate
 * checks the incoming report against the database.
 */
using System;
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    /// <summary>
    /// Adds, updates or deletes a scheduled report. 
    /// </summary>
    public class ScheduledReportUpdater : IDbUpdateManager
    {
        private WcfScheduledReport mUpdate;
        /// <summary>
        /// Null until ManageUpdate loads it, or when no row exists for the id.
        /// </summary>
        private WcfScheduledReport mPreviousItem;
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ScheduledReportUpdate;

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public ScheduledReportUpdater(WcfScheduledReport update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ScheduledReportUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // The logger receives the parent location that LocationTreeDb resolves for the
            // report's location, along with the report itself.
            var parentLocationIdForLogging = new LocationTreeDb(logInfo.DbConnection)
                .GetParentLocationLoggingForLocationId(mUpdate.LocationId);
            return ScheduledReportChangeLogger.LogChanges(mUpdate, mPreviousItem, parentLocationIdForLogging,
                logInfo);
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfScheduledReportValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var scheduledReportDb = new ScheduledReportDb(logInfo.DbConnection, mUseDbIdentity);
            mPreviousItem = new WcfScheduledReportGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);

            // Deleting a report id that is not stored always throws here, whatever the identity
            // setting.
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                    throw new ArgumentException(
                        $"Cannot delete non-existing scheduled report id {mUpdate.Id}");
                scheduledReportDb.Add(mUpdate);
                return;
            }

            if (mUpdate.Delete)
            {
                // Only the id is needed to delete a stored report.
                scheduledReportDb.Delete(mUpdate.Id);
                return;
            }

            // Any existing report that is not being deleted is overwritten with the submitted
            // values.
            scheduledReportDb.Update(mUpdate);
        }
    }
}
