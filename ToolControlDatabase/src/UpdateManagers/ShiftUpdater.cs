/*
 * Adds, updates or deletes one shift. ManageUpdate clears clashing unique fields when ids come
 * from the caller, loads the stored shift into mPreviousItem, then adds it, deletes it or updates
 * it. The name is fixed once the shift exists. A delete first moves every employee off the shift
 * and collects those events in RecordedEvents. LogChanges and GetPreviousInfo reflect the stored
 * shift only after ManageUpdate.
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
    /// Adds, updates or deletes a shift in the database. 
    /// </summary>
    public class ShiftUpdater : IDbUpdateManager
    {
        private readonly WcfShift mUpdate;
        private WcfShift mPreviousItem;
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ShiftsUpdate;

        public ShiftUpdater(WcfShift update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ShiftUpdater);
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
            return ShiftChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfShiftValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var shiftsDb = mUseDbIdentity
                ? new ShiftsDb(logInfo)
                : new ShiftsDb(logInfo.DbConnection, mUseDbIdentity);

            // Skipped under database identity. It runs before the lookup and receives both the id
            // and the name.
            if (!mUseDbIdentity)
                shiftsDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);
            mPreviousItem = new WcfShiftGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);

            if (mPreviousItem == null)
            {
                // Deleting a shift that is not stored throws only under database identity and is
                // otherwise a no-op.
                if (mUpdate.Delete)
                {
                    if (mUseDbIdentity)
                        throw new ArgumentException($"Cannot delete non-existing shift id {mUpdate.Id}");
                    return;
                }
                shiftsDb.Add(mUpdate);
                return;
            }

            if (mUpdate.Delete)
            {
                // Employees are moved off the shift before it is removed, and the events from that
                // swap are kept for the caller.
                RecordedEvents.AddRange(shiftsDb.SwapShiftForAllEmployees(mUpdate.Id));
                shiftsDb.Delete(mUpdate);
                return;
            }
            
            // The comparison is case-sensitive, so even a change only in letter case is refused.
            if (mPreviousItem.Name != mUpdate.Name)
            {
                throw new ArgumentException($"Cannot change name for shift id {mUpdate.Id}");
            }
            shiftsDb.Update(mUpdate);
        }
    }
}
