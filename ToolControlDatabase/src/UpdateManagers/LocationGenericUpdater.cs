/*
 * Adds or updates one generic location record. mUseDbIdentity is passed to the validator and the
 * database classes. ManageUpdate looks up the record by id and stores it in mPreviousItem, adds it
 * if missing, and otherwise updates it but refuses a name change. When an update deactivates a
 * generic that was active, its template relations are emptied and the returned events are
 * collected in RecordedEvents. LogChanges compares mUpdate with mPreviousItem, so it only has a
 * previous state to compare after ManageUpdate has run.
 */
using System;
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class LocationGenericUpdater : IDbUpdateManager
    {
        private WcfLocationGeneric mUpdate = null;
        private WcfLocationGeneric mPreviousItem = null;
        /// <summary>
        /// When true, validation, Db construction and the unique-field clearing step all take the
        /// database-identity path.
        /// </summary>
        private bool mUseDbIdentity = false;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationGeneric;

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationGenericUpdater(WcfLocationGeneric update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "LocationGenericUpdater";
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
            return LocationGenericChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents
        {
            get
            {
                return mRecordedEvents;
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfLocationGenericValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            LocationGenericDb db = new LocationGenericDb(logInfo.DbConnection, mUseDbIdentity);

            // Runs only when ids are not database-assigned. It receives the update's id and name
            // and runs before GetById, so the lookup sees the table after this step.
            if (!mUseDbIdentity) db.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);

            mPreviousItem = db.GetById(mUpdate.Id);

            if (mPreviousItem == null)
            {
                db.Add(mUpdate);
            }
            else
            {
                // A generic keeps its name for its whole life. Renaming an existing id throws
                // before Update, so Update writes nothing.
                if (mPreviousItem.Name != mUpdate.Name) throw new ArgumentException(String.Format("Cannot change name for location generic id {0}", mUpdate.Id));
                db.Update(mUpdate);
            }

            // Fires only on an active-to-deactivated change. For example, previous Deactivated
            // false and update true clears relations; a new record, or one that was already
            // deactivated, is left alone.
            if (mPreviousItem != null && !mPreviousItem.Deactivated && mUpdate.Deactivated)
            {
                // Unassign by making the relations empty

                LocationTemplateDb templateDb = mUseDbIdentity ? new LocationTemplateDb(logInfo) : new LocationTemplateDb(logInfo.DbConnection, mUseDbIdentity);

                // Passing an empty junction array leaves the generic with no template relations;
                // the events returned for that change are kept.
                mRecordedEvents.AddRange(templateDb.UpdateLocationTemplatesForGeneric(mUpdate.Id, new WcfTemplateGenericJunction[0]));
            }
        }
    }
}
