/*
 * Applies one incoming device update to the database as one of the IDbUpdateManager update
 * managers: Validate checks the update, ManageUpdate writes it, and LogChanges turns the
 * difference into event logs. ManageUpdate follows one of three paths. A device whose serial
 * number is not yet stored gets its own location, a place in the location tree and usually a tool
 * entry. A stored device whose location is deactivated is reactivated together with its tool. Any
 * other stored device is rewritten but keeps its stored location and tool. The stored device is
 * read only by ManageUpdate, so LogChanges and GetPreviousInfo see prior state only after
 * ManageUpdate has run.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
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
    public class DeviceUpdater : IDbUpdateManager
    {
        #region IDbUpdateManager Members
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        /// <summary>
        /// The incoming update; ManageUpdate changes its Device, DefaultTool, MasterTool and Tool
        /// in place, so LogChanges later works from the values that were actually written.
        /// </summary>
        private readonly WcfDeviceUpdate mUpdate;
        /// <summary>
        /// Stored device read by ManageUpdate; null before ManageUpdate runs, or when the serial
        /// number is not yet stored.
        /// </summary>
        private WcfDevice mPreviousItem;
        private readonly bool mIsService;
        private readonly bool mIsAdminClient;
        /// <summary>
        /// Serial number of the device this code runs on; only non-service, non-admin callers
        /// compare the update's serial number with it.
        /// </summary>
        private readonly string mCurrentDeviceSerialNumber;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public DeviceUpdater(WcfDeviceUpdate update, string mySerialNumber, IUserDefinedFieldCacheProvider udfCache, bool isService = false, bool isAdmin = false)
        {
            mUpdate = update;
            mIsService = isService;
            mIsAdminClient = isAdmin;
            mCurrentDeviceSerialNumber = mySerialNumber;
            mUdfCache = udfCache;
        }

        /// <summary>
        /// Used for debugging and tracing
        /// </summary>
        /// <returns></returns>
        public string GetUpdateType()
        {
            return nameof(DeviceUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfDeviceUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsService);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Get the parent location before the changes are made for the new parent
            int parentLocationLogging = new LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(mUpdate.Device.InventoryLocationId);

            // mPreviousItem is null for a new device or if ManageUpdate has not yet run, so the
            // logger then gets no stored device to compare with.
            return DeviceChangeLogger.LogChanges(mUpdate.Device, mPreviousItem, logInfo, parentLocationLogging);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var isEwiCabinet = false;
            // The comparison ignores case, so "ab12" and "AB12" count as the same device. Only a
            // non-service, non-admin caller updating some other device gets ToolId cleared and
            // skips tool creation for a new device.
            if (!mIsService && !mIsAdminClient && !mUpdate.Device.SerialNumber.Equals(mCurrentDeviceSerialNumber, System.StringComparison.OrdinalIgnoreCase))
            {
                mUpdate.Device.ToolId = null;
                isEwiCabinet = true; // A non-admin client will not be able to write to the EWI_CABINET table, so we'll just let the service manage it.
            }
            DeviceDb deviceDb = new DeviceDb(logInfo.DbConnection);
            LocationDb locationDb = new LocationDb(logInfo.DbConnection, mIsService);
            WcfLocationGetter locationGetter = new WcfLocationGetter(logInfo.DbConnection);

            // Devices are keyed by serial number, so this lookup chooses between the new-device
            // path and the two stored-device paths below.
            mPreviousItem = new WcfDeviceGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Device.SerialNumber);
            WcfLocation previousDeviceLocation = mPreviousItem == null ? null : locationGetter.GetByPrimaryKey(mPreviousItem.InventoryLocationId);

            var serialNumberInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(mUpdate.Device.SerialNumber);

            // For a new device the location id is -1 on the service, and otherwise the
            // InventoryLocationId the client already chose. The location's name and customer id
            // both take the serial number.
            if (mPreviousItem == null)
            {
                // New device
                var newLocation = new WcfLocation(serialNumberInfo.Type)
                {
                    Id = mIsService ? -1 : mUpdate.Device.InventoryLocationId,
                    Name = mUpdate.Device.SerialNumber,
                    CustomerId = mUpdate.Device.SerialNumber // CAN'T UPDATE CUSTOMER ID BC THIS WILL BREAK THE UNIQUE CONSTRAINT
                };

                bool locationFound;
                var localLocationDb = new LocationDb(logInfo.DbConnection, mIsService);
                // A stored location with this id is kept as it is, unless its name equals
                // LocationUpdater.GetTempLocationName for that id. In that case it is overwritten
                // with the device's name and customer id.
                var storedLocation = locationGetter.GetByPrimaryKey(newLocation.Id);
                if (storedLocation is null)
                {
                    locationFound = false;
                    localLocationDb.Add(newLocation);
                }
                else
                {
                    locationFound = true;
                    if (storedLocation.Name == LocationUpdater.GetTempLocationName(newLocation.Id))
                    {
                        localLocationDb.Update(newLocation);
                    }
                }

                // A new device must have a parent; without ParentLocationId the update throws
                // ArgumentException.
                if (mUpdate.ParentLocationId.HasValue)
                {
                    LocationTreeDb treeDb = new LocationTreeDb(logInfo.DbConnection);

                    var idRelation = new WcfIdRelation()
                    {
                        Id1 = mUpdate.ParentLocationId.Value,
                        Id2 = newLocation.Id
                    };
                    // Nothing changes when the parent-child pair already exists. Otherwise a
                    // location that was already stored is moved with its subtree under the parent,
                    // and a freshly added location just gets the new relation.
                    if (!treeDb.DoesRelationExist(idRelation))
                    {
                        if (locationFound)
                        {
                            treeDb.MoveSubTree(newLocation.Id, mUpdate.ParentLocationId.Value);
                        }
                        else
                        {
                            treeDb.Add(idRelation);
                        }
                    }
                }
                else
                {
                    throw new System.ArgumentException("ParentLocationId does not have value for new device");
                }

                // The device points at the location handled above. A tool entry is created only
                // when isEwiCabinet was left false.
                mUpdate.Device.InventoryLocationId = newLocation.Id;
                if (!isEwiCabinet)
                {
                    AddToolEntryForDeviceUpdate(logInfo.DbConnection, logInfo, newLocation.Id, serialNumberInfo);
                }
                deviceDb.Add(mUpdate.Device);
                return;
            }
            // A stored device whose location is deactivated: the location is re-enabled, and the
            // device's previous tool is re-enabled too if the update carries a tool id.
            if (previousDeviceLocation.Deactivated)
            {
                // WriteCount does not trigger device updated event
                previousDeviceLocation.Deactivated = false;
                locationDb.Update(previousDeviceLocation);
                // When both the update and the stored device have tool ids, the stored tool wins:
                // it is reactivated and its id replaces the incoming ToolId. When the stored
                // device had none, a new tool is created at the device's existing location.
                if (mUpdate.Device.ToolId.HasValue)
                {
                    if (mPreviousItem.ToolId.HasValue)
                    {
                        WcfTool previousTool = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(mPreviousItem.ToolId.Value);
                        previousTool.Deactivated = false;
                        new ToolsDb(logInfo.DbConnection, mIsService).Update(previousTool);
                        mUpdate.Device.ToolId = previousTool.ID;

                    }
                    else
                    {
                        Log.Write(Log.Type.ERROR, "Expected to have a previous tool id and did not, creating it");
                        AddToolEntryForDeviceUpdate(logInfo.DbConnection, logInfo, previousDeviceLocation.Id, serialNumberInfo);
                    }
                }
                deviceDb.Update(mUpdate.Device);
                return;
            }
            // Any other stored device keeps its stored location and tool, so this path changes
            // only the remaining device fields.
            mUpdate.Device.InventoryLocationId = mPreviousItem.InventoryLocationId;
            mUpdate.Device.ToolId = mPreviousItem.ToolId;
            deviceDb.Update(mUpdate.Device);
        }

        /// <summary>
        /// Gives the device a tool entry. It reuses the default tool registered for the serial
        /// number's default part number with device issue behavior; if there is none, it creates a
        /// master tool and a default tool for it. A DefaultTool, MasterTool or Tool already on the
        /// update is used instead of a generated one. Generated ids are -1 on the service and the
        /// next free local id otherwise. The method ends by setting Device.ToolId.
        /// </summary>
        private void AddToolEntryForDeviceUpdate(DbConnection dbConnection, LogInfo logInfo, int deviceLocationId, DeviceInfo deviceInfo)
        {
            string serialNumberPartNumber = deviceInfo.DefaultPartNumber;
            var defaultToolDb = new DefaultToolDb(dbConnection, mIsService);
            var defaultToolGetter = new WcfDefaultToolGetter(logInfo.DbConnection);

            WcfDefaultTool matchingDefaultTool = defaultToolGetter.GetByPartNumberAndIssueBehavior(serialNumberPartNumber, IssueBehavior.Device);

            if (matchingDefaultTool == null)
            {
                if (mUpdate.DefaultTool == null)
                {
                    mUpdate.DefaultTool = new WcfDefaultTool(mIsService ? -1 : defaultToolGetter.GetNextAvailableLocalId(), serialNumberPartNumber, deviceInfo.DefaultDescription, -1, IssueBehavior.Device);
                }
                var masterToolDb = new MasterToolDb(dbConnection, mIsService, mUdfCache);
                if (mUpdate.MasterTool == null)
                {
                    mUpdate.MasterTool = new WcfMasterTool
                    {
                        Id = mIsService ? -1 : new WcfMasterToolGetter(dbConnection, mUdfCache).GetNextAvailableLocalId(),
                        Deactivated = false,
                        Description = mUpdate.DefaultTool.Description,
                        PartNumber = mUpdate.DefaultTool.PartNumber,
                        IssueBehavior = IssueBehavior.Device,
                    };
                }
                masterToolDb.Add(mUpdate.MasterTool);

                // Only the service logs the master tool's creation here; those events are returned
                // through RecordedEvents, not through LogChanges.
                if (mIsService)
                {
                    RecordedEvents.AddRange(MasterToolChangeLogger.LogChanges(mUpdate.MasterTool, null, logInfo,
                        new WcfUserDefinedFieldGetter(logInfo.DbConnection).FilterByTargetTable(UserDefinedFieldTargets.MasterTool)));
                }

                // The default tool is linked to the master tool's id only after the master tool
                // has been added, and it is added itself only after that link is set.
                mUpdate.DefaultTool.MasterIdDefault = mUpdate.MasterTool.Id;
                defaultToolDb.Add(mUpdate.DefaultTool);
                matchingDefaultTool = mUpdate.DefaultTool;
            }
            ToolsDb toolDb = new ToolsDb(dbConnection, mIsService);
            if (mUpdate.Tool == null)
            {
                // The new tool refers to the master and default tool ids, sits at the device's
                // location and carries the update's ParentLocationId.
                mUpdate.Tool = new WcfTool(matchingDefaultTool.MasterIdDefault, matchingDefaultTool.Id, deviceLocationId,
                    mUpdate.ParentLocationId, null, mIsService ? -1 : new WcfToolGetter(logInfo.DbConnection).GetNextAvailableLocalId());
            }
            toolDb.Add(mUpdate.Tool);

            mUpdate.Device.ToolId = mUpdate.Tool.ID;
        }
        #endregion
    }
}
