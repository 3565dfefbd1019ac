/*
 * Logs the admin out after inactivity, using the admin session timeout from the configuration
 * applied to the current location, or to the root location when there is none. The base
 * AbstractLogoutMonitor reads the timeout through GetIntervalInSeconds. The value is re-read from
 * the database at construction, when the current location changes, and whenever any location is
 * updated, and each re-read also calls Reset_NonStatic(false).
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    public class AdminSessionLogoutMonitor : AbstractLogoutMonitor
    {
        #region Constructor
        public AdminSessionLogoutMonitor(IDisplayManagerInfo info) : base(info)
        {
            UpdateInterval();
            // Both subscriptions keep strong references, so Dispose has to remove them.
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdatedEvent, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdatedEvent, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdatedEvent);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdatedEvent);
            base.Dispose();
        }
        #endregion

        #region Private
        private void OnCurrentLocationUpdatedEvent(WcfLocation obj)
        {
            UpdateInterval();
            Reset_NonStatic(false);
        }

        private void OnLocationUpdatedEvent(int obj)
        {
            UpdateInterval();
            Reset_NonStatic(false);
        }

        private void UpdateInterval()
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // A missing configuration or missing timeout yields 0. Each call opens and closes
                // its own connection.
                mIntervalInSeconds = new WcfConfigGetter(conn, null, null).GetAppliedConfigForLocationId(mInfo.CurrentLocation?.Id ?? EventLog.ROOT_LOCATION_ID)?.AdminSessionTimeoutSeconds ?? 0;
            }
        }
        #endregion

        #region Protected
        protected override int GetIntervalInSeconds()
        {
            return mIntervalInSeconds;
        }
        #endregion

        #region Variables
        private int mIntervalInSeconds;
        #endregion
    }
}
