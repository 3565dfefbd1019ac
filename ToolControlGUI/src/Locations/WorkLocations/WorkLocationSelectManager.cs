/*
 * Drives the multi-step choice of where an employee works: a work location, then optionally a
 * generic from that location's template, then optionally a work-order scan, ending in one
 * callback. The constructor starts the flow at once. Each picker's callback decides the next step
 * from configuration read fresh from the database, so mWorkLocation, mLocationGeneric and
 * mWorkOrder build up across steps. Complete hands the collected values to the callback, and
 * Cancel hands it all nulls. A blank scan or a backed-out generic step returns to an earlier
 * picker rather than ending the flow.
 */
using System;
using System.Data.Common;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationSelectManager
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly bool mSpeakPromptText;
        private readonly WcfEmployee mEmployee;
        private readonly Action<WcfEmployee, int?, WcfLocation, WcfLocationGeneric, string> mCallback;
        private readonly int mDeviceLocationId;
        private WcfLocation mWorkLocation;
        /// <summary>
        /// Starts as initialLocation and is the root passed to the work-location picker. After a
        /// pick it becomes that node's ParentId, so a relaunch opens there, and Complete reports
        /// it.
        /// </summary>
        private int? mWorkLocationParentId;
        private WcfLocationGeneric mLocationGeneric;
        private string mWorkOrder;
        private readonly int mInactivityTimeoutSecs;
        /// <summary>
        /// Created on first use by ConfigGetter and kept for the life of the manager.
        /// </summary>
        private WcfConfigGetter mConfigGetter; 
        public WorkLocationSelectManager(IDisplayManagerInfo info, int deviceLocationId, WcfEmployee employee, int initialLocation, Action<WcfEmployee, int?, WcfLocation, WcfLocationGeneric, string> callback, bool speakPromptText = false, int inactivityTimeoutSecs = 0)
        {
            mInfo = info;
            mEmployee = employee;
            mCallback = callback;
            mSpeakPromptText = speakPromptText;
            mWorkLocationParentId = initialLocation;
            mDeviceLocationId = deviceLocationId;
            mInactivityTimeoutSecs = inactivityTimeoutSecs;
            LaunchSelectWorkLocation();
        }

        /// <summary>
        /// Reuses one getter but rebinds it to the caller's connection each time, because every
        /// step opens and disposes its own connection.
        /// </summary>
        private WcfConfigGetter ConfigGetter(DbConnection dbConnection)
        {
            if (mConfigGetter == null)
            {
                mConfigGetter = new WcfConfigGetter(dbConnection);
            }
            else
            {
                mConfigGetter.RefreshDbConnection(dbConnection); 
            }

            return mConfigGetter; 
        }

        /// <summary>
        /// Reads the device location's applied config and whether the employee has any valid work
        /// location. If the config or GUI type suppresses the prompt, it completes with no
        /// location. Otherwise it shows the picker when the employee can pick, falls back to a
        /// work-order scan when only that is enabled, and otherwise completes.
        /// </summary>
        private void LaunchSelectWorkLocation()
        {
            mWorkLocation = null;
            bool workOrderEntry = false;
            bool canPickWorkLocation = false;
            bool suppressWorkLocationsPrompt = false;

            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var ltDb = new LocationTreeDb(conn);
                var config = ConfigGetter(conn).GetAppliedConfigForLocationId(mDeviceLocationId);
                // A missing config counts as false for both flags.
                suppressWorkLocationsPrompt = config?.SuppressWorkLocationsPrompt ?? false;
                workOrderEntry = config?.WorkOrderEntryEnabled ?? false;
                canPickWorkLocation = ltDb.ValidWorkLocationCheck(mEmployee.Id);
            }

            if (suppressWorkLocationsPrompt || mInfo.GuiType.AlwaysBypassWorkLocationSelection())
            {
                Complete();
            }
            else
            {
                if (canPickWorkLocation)
                {
                    // Both callbacks are wired, so on this one screen the employee may tap a
                    // location or scan a work order. The prompt names both only when work-order
                    // entry is on.
                    new WorkLocationSelectorVM(mInfo, mEmployee, mWorkLocationParentId.Value,
                        workOrderEntry
                            ? (GUIStrings.SelectWorkLocation + " / " + GUIStrings.ScanWorkOrder)
                            : GUIStrings.SelectWorkLocation,
                        workOrderEntry, OnWorkLocationPicked, OnWorkOrderScanReceived, mSpeakPromptText, mInactivityTimeoutSecs).Launch();
                }
                else if (workOrderEntry)
                {
                    LaunchScanWorkOrder();
                }
                else
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// Without a flag, as on the blank-scan retry path, the work-order setting comes from the
        /// picked work location's own applied config instead of the device's. Any earlier generic
        /// is cleared so a fresh choice is made.
        /// </summary>
        private void LaunchSelectTemplateGeneric(bool? workOrderEntryEnabled = null)
        {
            mLocationGeneric = null;

            if (!workOrderEntryEnabled.HasValue)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    workOrderEntryEnabled = ConfigGetter(conn)
                        .GetAppliedConfigForLocationId(mWorkLocation.Id)?.WorkOrderEntryEnabled ?? false;
                }
            }

            // The generic picker is scoped to mWorkLocation.Id, so a work location must already be
            // chosen before this runs.
            new Templates.LocationTemplateGenericPickerOverlayVM(mInfo, mWorkLocation.Id,
                workOrderEntryEnabled.Value
                    ? (GUIStrings.SelectSecondaryWorkLocation + " / " + GUIStrings.ScanWorkOrder)
                    : GUIStrings.SelectSecondaryWorkLocation, OnLocationGenericPicked, OnWorkOrderScanReceived, mSpeakPromptText, mInactivityTimeoutSecs).Launch();
        }
        
        private void LaunchScanWorkOrder()
        {
            // Scans are screened by WorkOrderScanFilter. The result goes to
            // OnWorkOrderScanReceived, the same handler the pickers use, so a blank result steps
            // back instead of completing.
            new UserScanRequestVM(
                GUIStrings.ScanWorkOrder,
                x => OnWorkOrderScanReceived(x),
                mInfo,
                userScanTimeoutSeconds: 10000,
                speakPrompt: mSpeakPromptText,
                scanFilter: WorkOrderScanFilter).Launch();
        }

        private bool WorkOrderScanFilter(HardwareInterfaces.UserScanData scanData)
        {
            return WorkOrderValidator.IsValidWorkOrderScan(scanData, mInfo); 
        }

        /// <summary>
        /// mWorkLocation and mLocationGeneric can still be null here when the flow skipped those
        /// steps.
        /// </summary>
        private void Complete()
        {
            mCallback?.Invoke(mEmployee, mWorkLocationParentId, mWorkLocation, mLocationGeneric, mWorkOrder);
        }

        private void Cancel()
        {
            // All-null arguments, including the employee, tell the callback the selection was
            // abandoned.
            mCallback?.Invoke(null, null, null, null, null);
        }

        /// <summary>
        /// A null node means the picker was cancelled. Otherwise the full location record is loaded
        /// and the next step is chosen in order: a template leads to the generic picker, else
        /// enabled work-order entry leads to a scan, else the flow completes.
        /// </summary>
        private void OnWorkLocationPicked(LocationTreeDisplay obj)
        {
            if (obj == null)
            {
                Cancel();
            }
            else
            {
                mWorkLocationParentId = obj.ParentId;
                bool workOrderEntryEnabled = false;

                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    mWorkLocation = new WcfLocationGetter(conn).GetByPrimaryKey(obj.Id);
                    // Work-order entry is read from the chosen location's config, not the
                    // device's. It is passed to LaunchSelectTemplateGeneric so that method skips a
                    // second lookup.
                    workOrderEntryEnabled = ConfigGetter(conn).GetAppliedConfigForLocationId(mWorkLocation.Id)
                        ?.WorkOrderEntryEnabled ?? false;
                }

                if (mWorkLocation.TemplateId.HasValue)
                {
                    LaunchSelectTemplateGeneric(workOrderEntryEnabled);
                }
                else if (workOrderEntryEnabled)
                {
                    LaunchScanWorkOrder();
                }
                else
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// A null junction means the generic step was backed out, which restarts at the
        /// work-location picker. When a generic is chosen, the junction's own WorkOrderEnabled
        /// flag, not the location config, decides whether a scan follows.
        /// </summary>
        private void OnLocationGenericPicked(WcfTemplateGenericJunction? templateGeneric)
        {
            if (templateGeneric.HasValue)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    mLocationGeneric = new LocationGenericDb(conn).GetById(templateGeneric.Value.GenericId);
                }

                if (templateGeneric.Value.WorkOrderEnabled)
                {
                    LaunchScanWorkOrder();
                }
                else
                {
                    Complete();
                }
            }
            else
            {
                LaunchSelectWorkLocation();
            }
        }

        /// <summary>
        /// A non-blank value becomes the work order and completes the flow. A blank one steps back:
        /// to the generic picker if a generic was chosen, else to the work-location picker if a
        /// location was, else the flow cancels.
        /// </summary>
        private void OnWorkOrderScanReceived(string workOrder)
        {
            Log.Write($"User input: {workOrder}");
            if (!string.IsNullOrWhiteSpace(workOrder))
            {
                mWorkOrder = workOrder;
                Complete();
            }
            else if (mLocationGeneric != null)
            {
                LaunchSelectTemplateGeneric();
            }
            else if (mWorkLocation != null)
            {
                LaunchSelectWorkLocation();
            }
            else
            {
                Cancel();
            }
        }
    }
}
