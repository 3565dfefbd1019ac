/*
 * Changes an existing status type; it never adds or deletes one. ManageUpdate loads the stored row
 * into mPreviousItem and throws if none exists. It then hands both the new and the stored values
 * to UpdateSpecial. LogChanges and GetPreviousInfo use that stored row, so they reflect it only
 * after ManageUpdate.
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
    /// Updates an existing status type. 
    /// </summary>
    public class StatusTypeUpdater : IDbUpdateManager
    {
        private WcfStatusType mUpdate;
        private WcfStatusType mPreviousItem;
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.StatusTypeUpdate;

        public StatusTypeUpdater(WcfStatusType update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(StatusTypeUpdater);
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
            return StatusTypeChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfStatusTypeValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var statusTypeDb = new StatusTypeDb(logInfo.DbConnection, mUseDbIdentity);
            mPreviousItem = new WcfStatusTypeGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);
            // A missing id is an error rather than an add.
            if (mPreviousItem == null)
                throw new ArgumentException($"Status type id {mUpdate.Id} was not retrieved from dB");

            // The stored values go in alongside the update, so the write can work from both
            // versions.
            statusTypeDb.UpdateSpecial(mUpdate, mPreviousItem);
        }
    }
}
