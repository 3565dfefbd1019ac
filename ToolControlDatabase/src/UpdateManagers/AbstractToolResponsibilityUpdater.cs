/*
 * Base class for updaters that apply a WcfToolResponsibilityUpdate. It keeps the update, the
 * device location and the user-defined-field cache for the subclass to use, checks the update with
 * WcfToolResponsibilityUpdateValidator, and formats log text for both the requested update and the
 * tools as they were before it. The subclass decides how the update is applied and what gets
 * logged.
 */
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Text;

namespace ToolControlDatabase.UpdateManagers
{
    public abstract class AbstractToolResponsibilityUpdater : IDbUpdateManager
    {
        protected WcfToolResponsibilityUpdate mUpdate;
        protected int mDeviceLocationId;
        protected readonly IUserDefinedFieldCacheProvider mUdfCache;
        public abstract ConditionLocations ConditionLocation { get; }
        public abstract string GetUpdateType();
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        /// <summary>
        /// Tools as they stood before the update; GetPreviousInfo writes one LogInfo line per entry
        /// and returns "(Empty)" while the list is empty.
        /// </summary>
        protected List<WcfTool> mPreviousItems = new List<WcfTool>();

        protected AbstractToolResponsibilityUpdater(WcfToolResponsibilityUpdate update, int deviceLocationId, 
            IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdate = update;
            mDeviceLocationId = deviceLocationId;
            mUdfCache = udfCache;
        }

        /// <summary>
        /// A null update is logged as "(Empty)" instead of throwing.
        /// </summary>
        public string GetUpdateInfo() => mUpdate == null ? "(Empty)" : mUpdate.LogInfo();

        public string GetPreviousInfo()
        {
            if (mPreviousItems.Count == 0) return "(Empty)";
            var info = new StringBuilder();
            mPreviousItems.ForEach(u => info.AppendLine(u.LogInfo()));
            return info.ToString();
        }

        public List<ValidationError> Validate(LogInfo logInfo) =>
            WcfToolResponsibilityUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mDeviceLocationId, mUdfCache);

        public abstract List<WcfEventLog> LogChanges(LogInfo logInfo);

        public abstract void ManageUpdate(LogInfo logInfo);
    }
}
