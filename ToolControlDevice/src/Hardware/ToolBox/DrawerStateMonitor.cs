/*
 * Keeps one DrawerStateDisplay per toolbox drawer and updates it from drawer open and close
 * reports, from database drawer data and from application events. HardwareLayerInitialized builds
 * the list from the first camera calibration set, loads each drawer's saved bad-scan flag and
 * subscribes to the events; Dispose removes those subscriptions. When a drawer closes, the code
 * decides whether its scan counts as good, and checks scan completeness when the device config
 * requires it. After changes the device's BadDrawerState status is recomputed from all drawers,
 * and bad-scan flags and held incomplete-scan logs are written at logout or when the toolbox
 * becomes unsecured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlGUI;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlOperations;
using ToolControlOperations.FoamFiles;
using ToolControlOperations.EventLog.Events.Device;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class DrawerStateMonitor : NotifyPropertyChangedBase, IDisposable
    {
        #region Private Fields

        private readonly IDeviceInfo mInfo;
        private IToolboxHAL mHardwareLayer;

        #endregion

        #region Properties

        /// <summary>
        /// Filled in drawer-number order, so drawer n sits at index n - 1, which
        /// OnDrawerStateChanged relies on.
        /// </summary>
        public ObservableCollectionRange<DrawerStateDisplay> DrawerStates { get; private set; }

        #endregion

        #region Constructors

        public DrawerStateMonitor(IDeviceInfo info)
        {
            mInfo = info;
            DrawerStates = new ObservableCollectionRange<DrawerStateDisplay>();
        }
         
        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before drawer events arrive, because OnDrawerStateChanged indexes DrawerStates
        /// and reads mHardwareLayer. Without calibration data for the first camera, the list stays
        /// empty and none of the four events are subscribed.
        /// </summary>
        public void HardwareLayerInitialized(IToolboxHAL hardwareLayer)
        {
            mHardwareLayer = hardwareLayer;

            if (mHardwareLayer.DrawerStateChangeProvider != null)
            {
                mHardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
            }

            if (mHardwareLayer?.CameraCalibrationDataSet?[0] != null)
            {
                mInfo.ErrorHandlerFactory.Get(() =>
                {
                    CameraCalibrationData calibInfo = mHardwareLayer.CameraCalibrationDataSet[0];

                    int numDrawers = calibInfo.NumToolboxDrawers;
                    // Only the first NumToolboxDrawers calibration entries are used; any further
                    // entries are skipped.
                    IEnumerable<int> listOfDrawerPos =
                        calibInfo.DrawerCalData.Take(numDrawers).Select(d => d.DrawerPosition);

                    var differences = new List<int>();
                    // Each drawer's value is its position minus the previous position, starting
                    // from -1. For example, positions 0, 3 and 7 give 1, 3 and 4, shown as drawers
                    // 1, 2 and 3.
                    int previous = -1;
                    foreach (var val in listOfDrawerPos)
                    {
                        differences.Add(val - previous);
                        previous = val;
                    }

                    // Clearing before AddRange keeps a repeated call from adding the drawers
                    // twice.
                    DrawerStates.Clear();
                    DrawerStates.AddRange(differences.Select(((dh, idx) =>
                        new DrawerStateDisplay(idx + 1, dh))).ToList());

                    using (var cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        cn.Open();
                        DrawerDataDb drawerDataDb = new DrawerDataDb(cn);
                        List<WcfDrawerData> listOfAllDrawerData = drawerDataDb.GetListOfAll();

                        // Database rows whose drawer number has no display are skipped; for the
                        // others, the saved BadScan flag sets the starting IsGoodScan value.
                        listOfAllDrawerData.ForEach(d =>
                        {
                            var foundStateDisplay =
                                DrawerStates.FirstOrDefault(s => s.Id == d.DrawerNumber);
                            if (foundStateDisplay != null)
                            {
                                foundStateDisplay.IsGoodScan = !d.BadScan;
                            }
                        });
                    }

                    RefreshDrawerConditions();


                    // The handlers run on the UI thread, and passing true keeps a strong reference
                    // to them in the event, so Dispose has to unsubscribe them.
                    mInfo.EventManager.GetEvent<ToolUpdateEvent>()
                        .Subscribe(OnToolUpdateEvent, ThreadOption.UIThread, true);

                    mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>()
                        .Subscribe(OnCurrentEmployeeUpdated, ThreadOption.UIThread, true);

                    mInfo.EventManager.GetEvent<Events.DrawerTrainingSignaturesUpdatedEvent>()
                        .Subscribe(OnDrawerTrainingSignaturesUpdatedEvent, ThreadOption.UIThread, true);

                    mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>()
                        .Subscribe(OnToolDetectionDataProcessingCompleteEvent, ThreadOption.UIThread,
                            true);
                }, ConditionLocations.DrawerStateMonitorInit, HandlerType.LogError).Invoke();
            }
            else
            {
                Log.Write("No camera calibration data for DrawerStateMonitor, skipping init");
            }
        }

        public void Dispose()
        {
            if (mHardwareLayer?.DrawerStateChangeProvider != null)
            {
                mHardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
            }

            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            mInfo.EventManager.GetEvent<Events.DrawerTrainingSignaturesUpdatedEvent>().Unsubscribe(OnDrawerTrainingSignaturesUpdatedEvent);
            mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>()
                .Unsubscribe(OnToolDetectionDataProcessingCompleteEvent);
        }

        #endregion

        #region Private Helpers

        private void OnDrawerStateChanged(DrawerStateChangeData drawerStateChangeData)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                // DrawerNumber is one-based, so both DrawerStates and the calibration
                // DrawerCalData are indexed with DrawerNumber - 1.
                DrawerStateDisplay stateDisplay = DrawerStates[drawerStateChangeData.DrawerNumber - 1];
                stateDisplay.IsOpen = drawerStateChangeData.IsOpen;

                if (drawerStateChangeData.IsOpen)
                {
                    mInfo.SaveEventLogToDatabase(AccessLogBuilder.DrawerOpen(drawerStateChangeData.DrawerNumber, mInfo.EventInfo));
                }
                else
                {
                    mInfo.SaveEventLogToDatabase(AccessLogBuilder.DrawerClose(drawerStateChangeData.DrawerNumber, mInfo.EventInfo));

                    float fidSpacing = mHardwareLayer.CameraCalibrationDataSet[0].DrawerCalData[
                        drawerStateChangeData.DrawerNumber - 1].FidSpacingInPixels;
                    // A scan counts as complete when the last line seen is at or before the line
                    // derived from this drawer's fiducial spacing in pixels.
                    int completeScanInPixels = FoamConstants.GetCompleteScanBackLineInPixels(fidSpacing);
                    bool completeScan = (drawerStateChangeData.LastLineSeen <= completeScanInPixels);

                    // A bad scan reported by the hardware is logged whatever the drawer's shown
                    // state is.
                    if (!drawerStateChangeData.IsGoodScan)
                    {
                        mInfo.SaveEventLogToDatabase(
                            AccessLogBuilder.DrawerFailedBadScan(drawerStateChangeData.DrawerNumber, mInfo.EventInfo));
                    }

                    // A drawer that was good follows the hardware report, unless the config
                    // requires complete opening and the scan was incomplete; then it turns bad and
                    // an incomplete-scan log is held until logout. A drawer that was bad only
                    // turns good on a good and complete scan, which also drops the held log. For
                    // example, a good but incomplete scan leaves it bad.
                    if (stateDisplay.IsGoodScan)
                    {
                        if (mInfo.DeviceConfig.CompleteDrawerOpenForce && !completeScan)
                        {
                            stateDisplay.IsGoodScan = false;

                            stateDisplay.PendingIncompleteScanEventLog =
                                AccessLogBuilder.DrawerFailedIncompleteScan(null,
                                    drawerStateChangeData.DrawerNumber, mInfo.EventInfo);
                        }
                        else
                        {
                            stateDisplay.IsGoodScan = drawerStateChangeData.IsGoodScan;
                        }
                    }
                    else
                    {
                        if (drawerStateChangeData.IsGoodScan)
                        {
                            if (completeScan)
                            {
                                stateDisplay.IsGoodScan = true;
                                stateDisplay.PendingIncompleteScanEventLog = null;
                            }
                        }
                    }
                }

                stateDisplay.Refresh();

                // BadDrawerState is set when any drawer display generates a bad drawer status, and
                // is cleared otherwise.
                DeviceStatusHelper.UpdateDeviceStatusState(
                    DrawerStates.Any(ds => ds.GeneratesBadDrawerStateStatus),
                    ToolStatuses.BadDrawerState,
                    mInfo,
                    mInfo.Device.ToolId.Value,
                    true);
            }, ConditionLocations.DrawerStateMonitorDrawerStateChanged, HandlerType.LogError).Invoke();
        }

        private void OnCurrentEmployeeUpdated(WcfEmployee employee)
        {
            // On logout, the pending flags are cleared and the scan state is saved, then the held
            // incomplete-scan logs are saved in one batch and removed from the drawers. The
            // refresh below runs for every employee update.
            if (employee.Id < 0)
            {
                // clearing drawers on log out
                foreach (DrawerStateDisplay d in DrawerStates)
                {
                    d.HasPendingVerifyOrConfirm = false;
                }
                UpdateBadScanInDb();

                var logs = new List<WcfEventLog>();
                foreach (var drawer in DrawerStates)
                {
                    if (drawer.PendingIncompleteScanEventLog != null)
                    {
                        logs.Add(drawer.PendingIncompleteScanEventLog);
                        drawer.PendingIncompleteScanEventLog = null;
                    }
                }

                mInfo.SaveEventLogsToDatabase(logs);


            }

            RefreshDrawerConditions();
        }

        private void OnToolUpdateEvent(List<int> updates)
        {
            RefreshDrawerConditions();
        }

        private void OnDrawerTrainingSignaturesUpdatedEvent(int drawerNumber)
        {
            RefreshDrawerConditions();
        }

        /// <summary>
        /// Lets the database update each drawer display for the current employee, then refreshes
        /// every display and recomputes BadDrawerState; the handlers that only need a refresh all
        /// call this.
        /// </summary>
        private void RefreshDrawerConditions()
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                using (var cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    cn.Open();
                    DrawerDataDb drawerDataDb = new DrawerDataDb(cn);
                    drawerDataDb.RefreshDrawerStates(DrawerStates,
                        mInfo.CurrentEmployee.Id);
                }

                foreach (DrawerStateDisplay drawerStateDisplay in DrawerStates)
                {
                    drawerStateDisplay.Refresh();
                }

                DeviceStatusHelper.UpdateDeviceStatusState(
                    DrawerStates.Any(ds => ds.GeneratesBadDrawerStateStatus),
                    ToolStatuses.BadDrawerState,
                    mInfo,
                    mInfo.Device.ToolId.Value,
                    true);
            }, ConditionLocations.DrawerStateMonitorRefresh, HandlerType.LogError).Invoke();
        }

        /// <summary>
        /// Writes only the rows whose BadScan differs from the display. A drawer that becomes bad
        /// also gets a UTC BadScanDateTime, while one that becomes good keeps its old time; rows
        /// without a matching display are left alone.
        /// </summary>
        private void UpdateBadScanInDb()
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                using (var cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    cn.Open();
                    DrawerDataDb drawerDataDb = new DrawerDataDb(cn);

                    List<WcfDrawerData> listOfDrawerData = drawerDataDb.GetListOfAll();
                    listOfDrawerData.ForEach(d =>
                    {
                        var state = DrawerStates.FirstOrDefault(s => s.Id == d.DrawerNumber);
                        if (state != null)
                        {
                            if (state.IsGoodScan && d.BadScan)
                            {
                                d.BadScan = false;
                                drawerDataDb.Update(d);
                            }
                            else if (!state.IsGoodScan && !d.BadScan)
                            {
                                d.BadScan = true;
                                d.BadScanDateTime = DateTime.UtcNow;
                                drawerDataDb.Update(d);
                            }
                        }
                    });
                }
            }, ConditionLocations.DrawerStateMonitor, HandlerType.SaveEventLog).Invoke();
        }

        private void OnToolDetectionDataProcessingCompleteEvent(ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData data)
        {
            var display = DrawerStates.FirstOrDefault(s => s.Id == data.Drawer);

            if (display != null)
            {
                // A drawer has a pending verify or confirm when not all of its returns are
                // confirmed. The refresh, with its database work, only runs when this flag
                // actually changes.
                bool tempMissingTools = !data.AllReturnsConfirmedForDrawer;

                if (display.HasPendingVerifyOrConfirm != tempMissingTools)
                {
                    display.HasPendingVerifyOrConfirm = tempMissingTools;
                    RefreshDrawerConditions();
                }
            }
        }

        /// <summary>
        /// Becoming unsecured logs the event, marks every drawer bad, drops the held
        /// incomplete-scan logs, sets BadDrawerState and saves the bad flags. UnlockedWithKey
        /// follows isUnsecured both ways, but when the toolbox is secured again the drawers stay
        /// bad.
        /// </summary>
        public void ToolboxUnsecuredStateUpdated(bool isUnsecured)
        {
            if (isUnsecured)
            {
                mInfo.SaveEventLogToDatabase(AccessLogBuilder.UnlockedStartedSpontaneous(mInfo.EventInfo));
                foreach (DrawerStateDisplay state in DrawerStates)
                {
                    state.IsGoodScan = false;
                    state.PendingIncompleteScanEventLog = null;
                    state.Refresh();
                }
                DeviceStatusHelper.UpdateDeviceStatusState(true,
                    ToolStatuses.BadDrawerState,
                    mInfo,
                    mInfo.Device.ToolId.Value,
                    true);
                UpdateBadScanInDb();
            }

            DeviceStatusHelper.UpdateDeviceStatusState(isUnsecured,
                ToolStatuses.UnlockedWithKey,
                mInfo,
                mInfo.Device.ToolId.Value,
                true);
        }

        #endregion
    }
}
