/*
 * Adds, updates or deletes one location template and its list of generic junctions. ManageUpdate
 * loads the stored template into mPreviousItem. A delete of a missing template throws in
 * database-identity mode and otherwise returns without changes; any other missing template is
 * added. An existing template is either marked for deletion, with its Generics emptied, or updated
 * with its name kept. Junctions are then replaced when Generics is non-null. On delete, the
 * template is removed from all locations and then deleted. Events go to RecordedEvents, and
 * LogChanges diffs against mPreviousItem.
 */
using System;
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class LocationTemplateUpdater : IDbUpdateManager
    {
        /// <summary>
        /// ManageUpdate changes this object on delete by replacing Generics, so LogChanges and
        /// callers see the emptied list afterwards.
        /// </summary>
        private WcfTemplateUpdate mUpdate = null;
        private WcfTemplateUpdate mPreviousItem = null;
        private bool mUseDbIdentity = false;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTemplate;

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationTemplateUpdater(WcfTemplateUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "LocationTemplateUpdater";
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
            return LocationTemplateChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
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
            return WcfTemplateUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // Database-identity mode builds the Db from the whole LogInfo; otherwise it uses only
            // the connection.
            LocationTemplateDb db = mUseDbIdentity ? new LocationTemplateDb(logInfo) : new LocationTemplateDb(logInfo.DbConnection, mUseDbIdentity);

            if (!mUseDbIdentity) db.ClearUniqueFieldsNotAssignedToId(mUpdate.Id, mUpdate.Name);

            mPreviousItem = db.GetById(mUpdate.Id);

            if (mPreviousItem == null)
            {
                if (mUpdate.Delete)
                {
                    // The early return skips the junction, location and delete steps below, so
                    // nothing is written.
                    if (mUseDbIdentity) throw new ArgumentException(String.Format("Cannot delete non-existing template id {0}", mUpdate.Id));
                    else return; // ignore delete update to non-existing template in current-version offline platform
                }
                else db.Add(mUpdate);
            }
            else if (mUpdate.Delete)
            {
                // Unassign by making the relations empty
                mUpdate.Generics = new WcfTemplateGenericJunction[0];

                // The Deleted event is recorded only in database-identity mode, and it uses the
                // stored name from mPreviousItem.
                if (mUseDbIdentity)
                {
                    mRecordedEvents.Add(LocationTemplateLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Id, mPreviousItem.Name));
                }
            }
            else
            {
                // A rename is reported as a NotUnique validation error on the Name field, tagged
                // with this updater's ConditionLocation, rather than as an ArgumentException.
                if (mPreviousItem.Name != mUpdate.Name)
                {
                    List<ValidationError> errors = new List<ValidationError>{ new ValidationError(mUpdate.Id, ValidationErrorTypes.NotUnique, FieldTypes.Name, string.Empty, null) };
                    throw new ToolControlValidationException(ConditionLocation, errors);
                }

                db.Update(mUpdate);
            }

            // Null Generics leaves existing junctions untouched. An empty array, always set for a
            // delete, removes every junction.
            if (mUpdate.Generics != null) mRecordedEvents.AddRange(db.UpdateLocationGenericsForTemplate(mUpdate.Id, mUpdate.Generics));

            // Order matters: junctions are cleared above, then location references to the
            // template, and only then is the template row deleted.
            if (mUpdate.Delete)
            {
                // Cleanup location templates that have been deleted
                new LocationDb(logInfo.DbConnection, mUseDbIdentity).ClearTemplateFromAllLocations(mUpdate.Id);
                db.Delete(mUpdate);
            }
        }
    }
}
