/*
 * Applies a batch of default tool records to the database. Validate runs each record through
 * WcfDefaultToolValidator and merges the errors. ManageUpdate looks up each record by Id, then
 * inserts it if no stored record is found and updates it otherwise. On the service database it
 * also gathers change-log events and queues a pending update for active devices for each record,
 * then writes the gathered events once the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
    public class DefaultToolUpdater : IDbUpdateManager
    {
        private readonly List<WcfDefaultTool> mUpdateList;
        /// <summary>
        /// Holds the stored record found for the item ManageUpdate handled most recently. It is
        /// overwritten on every pass, so GetPreviousInfo reports only the last item, and shows
        /// "(Empty)" if that item was new or ManageUpdate has not run.
        /// </summary>
        private WcfDefaultTool mPreviousItem;
        private readonly bool mIsServiceDb;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DefaultToolManageUpdate;
        private readonly List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public DefaultToolUpdater(List<WcfDefaultTool> updateList, bool isServiceDb)
        {
            mUpdateList = updateList;
            mIsServiceDb = isServiceDb;
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateInfo()
        {
            if (mUpdateList is null) { return "(Empty)"; }

            return string.Join("\n", mUpdateList.Select(u => u.LogInfo()));
        }

        public string GetUpdateType()
        {
            return "DefaultToolUpdater";
        }

        /// <summary>
        /// Always returns an empty list. This updater's change events are built inside ManageUpdate
        /// and exposed through RecordedEvents instead.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            List<ValidationError> validationResult = new List<ValidationError>();
            // Errors from every item are concatenated without stopping early, so an empty result
            // means each item passed.
            foreach (WcfDefaultTool item in mUpdateList)
            {
                validationResult.AddRange(WcfDefaultToolValidator.Validate(item, logInfo.DbConnection, mIsServiceDb));
            }

            return validationResult;
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            DefaultToolDb addUpdateDb = new DefaultToolDb(logInfo.DbConnection, mIsServiceDb);
            WcfDefaultToolGetter wcfDefaultToolGetter = new WcfDefaultToolGetter(logInfo.DbConnection);
            PendingUpdateDb pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            // Taken once so that every pending update queued for this batch carries the same
            // timestamp.
            DateTime utcNow = DateTime.UtcNow;
            // Update our records.
            foreach (WcfDefaultTool item in mUpdateList)
            {
                // The lookup must come before the write. It decides between Add and Update, and it
                // supplies the prior state the change logger compares against.
                mPreviousItem = wcfDefaultToolGetter.GetByPrimaryKey(item.Id);

                if (mPreviousItem is null)
                {
                    addUpdateDb.Add(item);
                }
                else
                {
                    addUpdateDb.Update(item);
                }

                if (mIsServiceDb)
                {
                    mRecordedEvents.AddRange(DefaultToolChangeLogger.LogChanges(item, mPreviousItem, logInfo));

                    // Now send a pending update objects for this database update.
                    pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.ManageUpdate, item.Id, utcNow));
                }
            }

            // Events are written in one call after the loop, so a failure partway through the
            // batch leaves none of them stored.
            if (mIsServiceDb)
            {
                EventLogDb eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                eventLogDb.AddEventLogs(mRecordedEvents);
            }
        }
    }
}
