/*
 * Applies one maintenance-type change to the database. ManageUpdate reads the stored record by Id
 * and keeps it as the previous item, then adds, deletes or updates the record. Validate,
 * LogChanges and the info getters share the update and that previous item. LogChanges and
 * GetPreviousInfo see a previous item only after ManageUpdate has run.
 */
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;
using ToolControlDatabase.Validators;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using ToolControlSystem;

namespace ToolControlDatabase.UpdateManagers
{
    public class MaintenanceTypeUpdater : IDbUpdateManager
    {
        private WcfMaintenanceType mUpdate;
        private WcfMaintenanceType mPreviousItem;
        private bool mUseDbIdentity;
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DbMaintenanceType;
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public MaintenanceTypeUpdater(WcfMaintenanceType update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType() => "MaintenanceTypeUpdater";

        public string GetUpdateInfo() => mUpdate?.LogInfo() ?? "(Empty)";

        public string GetPreviousInfo() => mPreviousItem?.LogInfo() ?? "(Empty)";

        public List<WcfEventLog> LogChanges(LogInfo logInfo) =>
            MaintenanceTypeChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo) =>
            WcfMaintenanceTypeValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);

        public void ManageUpdate(LogInfo logInfo)
        {
            MaintenanceTypeDb dbUpdate = new MaintenanceTypeDb(logInfo.DbConnection, mUseDbIdentity);
            // The previous item is null when no row has this Id. It is read before any write, so
            // change logging compares against the state before the update.
            mPreviousItem = (new Getters.WcfMaintenanceTypeGetter(logInfo.DbConnection)).GetByPrimaryKey(mUpdate.Id);
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    // With database identity, deleting a missing row throws. Without it, a delete
                    // of an absent row is skipped.
                    if (mUseDbIdentity)
                        throw new ArgumentException($"Cannot delete non-existing maintenance type id {mUpdate.Id}");
                    else
                        return;
                }
                else if (mUpdate.CustomText == null || CustomTextChangeLogger.LogActiveStrings(mUpdate.CustomText).Count == 0)
                {
                    // A new type needs at least one active string in its custom text, as counted
                    // by LogActiveStrings.
                    throw new ArgumentException("No custom text was defined for new maintenance type");
                }
                else
                {
                    dbUpdate.Add(mUpdate);
                    return;
                }
            }

            if (mUpdate.Delete)
                dbUpdate.Delete(mUpdate);
            else
            {
                // An existing type keeps its name. Custom text that differs from the stored text
                // is rejected, while null custom text leaves the name unchanged.
                if (mUpdate.CustomText != null && !mUpdate.CustomText.TextEqual(mPreviousItem.CustomText))
                    throw new ArgumentException($"Cannot change name for maintenance type id {mUpdate.Id}");
                dbUpdate.Update(mUpdate);
            }
        }
    }
}
