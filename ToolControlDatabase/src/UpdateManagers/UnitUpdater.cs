/*
 * Writes a single storage unit through the caller's connection. ManageUpdate first reads the
 * stored row with the same Id and keeps it in mPreviousItem, so GetPreviousInfo and LogChanges
 * only see a previous unit once ManageUpdate has run. Before that, or for a new unit, the previous
 * unit is null and GetPreviousInfo reports "(Empty)".
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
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
    /// Adds, updates or deletes one storage unit, keeping the prior row for change logging.
    /// </summary>
    public class UnitUpdater: IDbUpdateManager
    {
        private readonly WcfUnit mUpdate;
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Set only by ManageUpdate; stays null until then and when no row with the update's Id
        /// exists.
        /// </summary>
        private WcfUnit mPreviousItem;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UnitUpdate;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public UnitUpdater(WcfUnit update, bool useDbIdentity = false)
        {
            mUpdate = update;
            // The same flag goes to the validator and to UnitDb, and decides whether deleting a
            // missing unit throws.
            mUseDbIdentity = useDbIdentity;
        }


        public string GetUpdateType()
        {
            return "UnitUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }


        /// <summary>
        /// Call after ManageUpdate, because the previous unit compared here is loaded there.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return UnitChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }


        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfUnitValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            UnitDb unitDb = new UnitDb(logInfo.DbConnection, mUseDbIdentity);

            // previous unit - used for logging
            mPreviousItem = new WcfUnitGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);

            // With no stored row, Delete is rejected or ignored and anything else is added; with a
            // stored row, the Delete flag picks delete over update.
            if (mPreviousItem == null)
            {
                // New unit
                if (mUpdate.Delete)
                {
                    // Deleting a unit that does not exist is an error only in database-identity
                    // mode; otherwise it is silently ignored.
                    if (mUseDbIdentity)
                    {
                        throw new ArgumentException($"Cannot delete non-existing unit id {mUpdate.Id}");
                    }
                    //else nothing to do
                }
                else
                {
                    unitDb.Add(mUpdate);
                }
            }
            else if (mUpdate.Delete)
            {
                unitDb.Delete(mUpdate);
            }
            else
            {
                unitDb.Update(mUpdate);
            }
        }
    }
}
