using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Base of the GUI updaters. An update reaches the local database through the IDbUpdateManager
    /// of GetUpdater (ManageUpdate, as the service's callbacks and the device's local changes run
    /// it), and the service through InternalUpdateToService (SendUpdateToService, Execute). The
    /// database updater is made once per updater, so validation, the update and FireEvents all see
    /// the same one.
    /// </summary>
    public abstract class AbstractGuiUpdater : IGuiUpdaterManager
    {
        /// <summary>
        /// Flags that an updater may add to its condition location.
        /// </summary>
        public const ConditionLocations LOCAL_STORAGE_MASK = (ConditionLocations)0x10000;
        public const ConditionLocations LOG_MASK = (ConditionLocations)0x20000;

        private IDbUpdateManager mDbUpdater;
        private bool mDbUpdaterMade;

        public abstract ConditionLocations ConditionLocation { get; }

        protected abstract IDbUpdateManager GetUpdater();

        protected abstract void FireEvents(IEventAggregator eventAggregator);

        /// <summary>
        /// Sends the update to the service. An updater that only works on the local database has
        /// nothing to send.
        /// </summary>
        protected virtual void InternalUpdateToService(IDisplayManagerInfo info)
        {
        }

        /// <summary>
        /// On a device the service is called under the device's own account, so the employee logged
        /// in at the device is named as the one responsible for the change; the admin client's
        /// calls are already made as its employee and name nobody (null).
        /// </summary>
        protected static int? GetDeviceLoggedInEmployeeIdOverride(IDisplayManagerInfo info)
        {
            return info.GuiType.IsDevice() ? info.CurrentEmployee?.Id : null;
        }

        /// <summary>
        /// The database updater of this update, made on first use.
        /// </summary>
        private IDbUpdateManager DbUpdater
        {
            get
            {
                if (!mDbUpdaterMade)
                {
                    mDbUpdater = GetUpdater();
                    mDbUpdaterMade = true;
                }
                return mDbUpdater;
            }
        }

        public virtual string GetUpdateType()
        {
            return GetType().Name;
        }

        public virtual string GetUpdateInfo()
        {
            return DbUpdater?.GetUpdateInfo() ?? "(Empty)";
        }

        public virtual string GetPreviousInfo()
        {
            return DbUpdater?.GetPreviousInfo() ?? "(Empty)";
        }

        /// <summary>
        /// Validates, sends the update to the service and then tells the listeners.
        /// </summary>
        public virtual void Execute(IDisplayManagerInfo info)
        {
            ValidateUpdate(info);
            SendUpdateToService(info);
            FireEvents(info.EventManager);
        }

        /// <summary>
        /// A fault of the service comes back as a ToolControlException (a ToolControlValidationException
        /// when the service refused the update's values).
        /// </summary>
        public void SendUpdateToService(IDisplayManagerInfo info)
        {
            ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocation, () => InternalUpdateToService(info));
        }

        public virtual List<ValidationError> Validate(LogInfo logInfo)
        {
            return DbUpdater.Validate(logInfo);
        }

        /// <summary>
        /// Throws a ToolControlValidationException when the update fails validation against the
        /// local database.
        /// </summary>
        public void ValidateUpdate(IDisplayManagerInfo info)
        {
            ValidateUpdate(info.DbConnectionString, info.CurrentEmployee?.Id ?? -1);
        }

        public void ValidateUpdate(DbConnectionStringBuilder dbConnectionString)
        {
            ValidateUpdate(dbConnectionString, -1);
        }

        private void ValidateUpdate(DbConnectionStringBuilder dbConnectionString, int employeeId)
        {
            List<ValidationError> errors;
            using (DbConnection connection = DalFactory.GetDbConnection(dbConnectionString))
            {
                connection.Open();
                errors = Validate(new LogInfo(connection, employeeId, DateTime.UtcNow));
            }
            if (errors?.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocation, errors);
            }
        }

        /// <summary>
        /// Applies the update to the local database and then fires the events, when an event
        /// aggregator is given.
        /// </summary>
        public virtual void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs = false)
        {
            ManageUpdate(logInfo, saveEventLogs);
            if (eventAggregator != null)
            {
                FireEvents(eventAggregator);
            }
        }

        /// <summary>
        /// Applies the update and, when saveEventLogs is set, writes its event logs, all in one
        /// transaction. A LogInfo that holds an open connection is used as it is (its owner runs the
        /// transaction); otherwise a connection is opened from its connection string.
        /// </summary>
        public void ManageUpdate(LogInfo logInfo, bool saveEventLogs = false)
        {
            if (logInfo.DbConnection != null)
            {
                ApplyUpdate(logInfo, saveEventLogs);
                return;
            }

            using (var scope = new TransactionScope())
            using (DbConnection connection = DalFactory.GetDbConnection(logInfo.DbConnectionString))
            {
                connection.Open();
                ApplyUpdate(new LogInfo(connection, logInfo.EmployeeId, logInfo.LogTime), saveEventLogs);
                scope.Complete();
            }
        }

        private void ApplyUpdate(LogInfo logInfo, bool saveEventLogs)
        {
            IDbUpdateManager updater = DbUpdater;
            updater.ManageUpdate(logInfo);
            if (saveEventLogs)
            {
                var eventLogDb = new EventLogDb(logInfo.DbConnection, false);
                foreach (WcfEventLog eventLog in (updater.LogChanges(logInfo) ?? new List<WcfEventLog>()).Concat(updater.RecordedEvents ?? new List<WcfEventLog>()).ToList())
                {
                    eventLogDb.AddEventLog(eventLog);
                }
            }
        }
    }
}
