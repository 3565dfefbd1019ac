/*
 * Applies one update that links a location (Id1) to a contact. ManageUpdate reads the contact id
 * currently stored for that location into mPreviousItem, then adds the update's relation, so
 * GetPreviousInfo reports the earlier contact only after ManageUpdate has run. Validate and
 * LogChanges return empty lists, and RecordedEvents stays empty.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class LocationContactUpdater : IDbUpdateManager
    {
        private WcfIdRelation mUpdate = null;
        /// <summary>
        /// Holds 0 until ManageUpdate runs, so GetPreviousInfo returns "0" before then.
        /// </summary>
        private int mPreviousItem = 0;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationContact;

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationContactUpdater(WcfIdRelation update)
        {
            mUpdate = update;
        }

        public string GetUpdateType()
        {
            return "LocationContactUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem.ToString();
        }

        /// <summary>
        /// This relation produces no change-log entries: the result is always a new empty list.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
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
            return new List<ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            LocationsContactsDb db = new LocationsContactsDb(logInfo.DbConnection);

            // The read must come before Add; if the order were reversed, the previous value would
            // already show the new contact.
            mPreviousItem = db.GetContactIdForLocationId(mUpdate.Id1);

            db.Add(mUpdate);
        }
    }
}
