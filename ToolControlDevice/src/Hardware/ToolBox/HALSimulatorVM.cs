/*
 * Backs a simulator panel that drives a mocked toolbox HAL by hand: it opens and closes drawers,
 * sets how the mock lock behaves, and feeds in tool detection results. Opening a drawer tells the
 * mock HAL that the drawer state changed. When a DetectionMonitor has been set, it also loads that
 * drawer's cached tool data into ToolData. Closing a drawer turns ToolData into a
 * ToolDetectionSummaryData and sends it to the HAL with a drawer-closed state change, in an order
 * that depends on the drawer number. The training flags follow ChangeDeviceOperatingModeEvent and
 * decide which signatures go into the summary and whether the mock sends full resolution images.
 */
using Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.ToolBox;
using ToolControlSystem;
using ToolControlGUI;
using static ToolControlDevice.Events;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDevice;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class HALSimulatorVM : NotifyPropertyChangedBase
    {
        #region Properties
        public ICommand OpenDrawerCommand { get; }
        public ICommand CloseDrawerCommand { get; }
        public ICommand UpdateChargerStatusCommand { get; }

        /// <summary>
        /// Drawer numbers offered to the open command, running from 1 up to the drawer count of the
        /// first calibration entry.
        /// </summary>
        public ObservableCollection<int> Drawers { get; }

        private ObservableCollection<ToolDetectDataDisplay> mToolData;
        public ObservableCollection<ToolDetectDataDisplay> ToolData
        {
            get { return mToolData; }
            private set
            {
                mToolData = value;
                OnPropertyChanged(nameof(ToolData));
            }
        }

        /// <summary>
        /// Optional source of cached tool data. While it is null, opening a drawer leaves ToolData
        /// unchanged.
        /// </summary>
        public ToolDetectionMonitor DetectionMonitor { get; set; } = null;
        private readonly ToolboxHALMock mToolboxHAL;

        private int mOpenDrawerNumber = -1;
        /// <summary>
        /// A value of -1 means no drawer is open. Any value of 0 or more counts as open, so the
        /// setter keeps DrawerIsOpen in step: setting 3 makes it true and setting -1 makes it
        /// false.
        /// </summary>
        public int OpenDrawerNumber
        {
            get { return mOpenDrawerNumber; }
            set
            {
                mOpenDrawerNumber = value;
                DrawerIsOpen = value >= 0;
                OnPropertyChanged(nameof(OpenDrawerNumber));
            }
        }
        private bool mDrawerIsOpen = false;
        public bool DrawerIsOpen
        {
            get { return mDrawerIsOpen; }
            set
            {
                mDrawerIsOpen = value;
                OnPropertyChanged(nameof(DrawerIsOpen));
            }
        }
        private bool mGoodDrawerScan = true;
        public bool GoodDrawerScan
        {
            get { return mGoodDrawerScan; }
            set
            {
                mGoodDrawerScan = value;
                OnPropertyChanged(nameof(GoodDrawerScan));
            }
        }
        private bool mFullDrawerScan = true;
        public bool FullDrawerScan
        {
            get { return mFullDrawerScan; }
            set
            {
                mFullDrawerScan = value;
                OnPropertyChanged(nameof(FullDrawerScan));
            }
        }

        private bool mIsTrainingMode = false;
        public bool IsTrainingMode
        {
            get { return mIsTrainingMode; }
            set
            {
                mIsTrainingMode = value;
                OnPropertyChanged(nameof(IsTrainingMode));
            }
        }
        private int mTrainingModeIndex = 0;
        public int TrainingModeIndex
        {
            get { return mTrainingModeIndex; }
            set
            {
                mTrainingModeIndex = value;
                OnPropertyChanged(nameof(TrainingModeIndex));
            }
        }
        private bool mEnableTagDisplay = true;
        public bool EnableTagDisplay
        {
            get { return mEnableTagDisplay; }
            set
            {
                mEnableTagDisplay = value;
                OnPropertyChanged(nameof(EnableTagDisplay));
            }
        }

        private ToolboxHALMockLockBehaviors mLockSimulatorBehavior;
        /// <summary>
        /// Only a real change raises the notification and is pushed to the mock HAL's LockBehavior.
        /// </summary>
        public ToolboxHALMockLockBehaviors LockSimulatorBehavior
        {
            get { return mLockSimulatorBehavior; }
            set
            {
                if (mLockSimulatorBehavior != value)
                {
                    mLockSimulatorBehavior = value;
                    OnPropertyChanged(nameof(LockSimulatorBehavior));
                    mToolboxHAL.LockBehavior = value;
                }
            }
        }

        /// <summary>
        /// Lists every value of the lock behavior enum, for binding a selector.
        /// </summary>
        public IEnumerable<ToolboxHALMockLockBehaviors> ToolboxHALMockLockBehaviorsValues
        { get { return System.Enum.GetValues(typeof(ToolboxHALMockLockBehaviors)).Cast<ToolboxHALMockLockBehaviors>(); } }

        private readonly IDeviceInfo mInfo;
        #endregion

        public HALSimulatorVM(ToolboxHALMock toolboxHAL, IDeviceInfo info)
        {
            mInfo = info;
            mToolboxHAL = toolboxHAL;
            // Starts the simulator on whatever lock behavior the mock HAL already has.
            LockSimulatorBehavior = mToolboxHAL.LockBehavior;
            OpenDrawerCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => OpenDrawerCommandCanExecute(),
                ExecuteDelegate = x => OpenDrawerCommandExecute((int)x)
            };
            CloseDrawerCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => CloseDrawerCommandCanExecute(),
                ExecuteDelegate = x => CloseDrawerCommandExecute()
            };
            // Reads the drawer count from index 0, so the calibration data set must hold at least
            // one entry.
            int nunmDrawers = mToolboxHAL.CameraCalibrationDataSet[0].NumToolboxDrawers;
            Drawers = new ObservableCollection<int>();
            for (int i = 1; i <= nunmDrawers; i ++)
            {
                Drawers.Add(i);
            }
            // Uses the Composite Events subscribe overload that delivers on the UI thread and
            // keeps a strong reference to the handler. Because of that strong reference, Dispose
            // has to unsubscribe.
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent, ThreadOption.UIThread, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);
        }

        /// <summary>
        /// Any mode other than DrawerTraining clears training mode. Every mode change also resets
        /// the training selection to index 0.
        /// </summary>
        private void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
        {
            IsTrainingMode = newMode == DeviceOperatingModes.DrawerTraining;
            TrainingModeIndex = 0;
        }

        /// <summary>
        /// Opening needs a logged-in employee and no drawer already open, so only one drawer can be
        /// open at a time.
        /// </summary>
        private bool OpenDrawerCommandCanExecute()
        {
            return !DrawerIsOpen && mInfo.IsEmployeeLoggedIn;
        }

        private void OpenDrawerCommandExecute(int drawerNumber)
        {
            OpenDrawerNumber = drawerNumber;
            // Reports the drawer as opened straight away, with no delay.
            mToolboxHAL.TestChangeDrawerStateStatus(new DrawerStateChangeData(mOpenDrawerNumber, true, true, 0));
            if (DetectionMonitor != null)
            {
                // Replaces ToolData as a whole, so the close step sends exactly the tools cached
                // for this drawer and mode.
                List<ToolDetectData> toolData = DetectionMonitor.GetCacheRefreshForDrawer(drawerNumber, IsTrainingMode);
                ToolData = new ObservableCollection<ToolDetectDataDisplay>(toolData.Select(c => new ToolDetectDataDisplay(c)));
            }
        }

        private bool CloseDrawerCommandCanExecute()
        {
            return DrawerIsOpen;
        }

        /// <summary>
        /// Marks the drawer closed first, then sends the scan summary and the closed state.
        /// GoodDrawerScan sets the reported scan quality, and FullDrawerScan sets the delay on the
        /// closed event.
        /// </summary>
        private void CloseDrawerCommandExecute()
        {
            int delayMs;
            int prevOpenDrawer = mOpenDrawerNumber;
            OpenDrawerNumber = -1;
            // A full scan sends the closed state with no delay, and a partial scan delays it by
            // 2000 ms.
            if (FullDrawerScan)
            {
                delayMs = 0;
            }
            else
            {
                delayMs = 2000; //magic number
            }

            // Force the mock hal to always send the full resolution images (used for colored borders) when training
            if (IsTrainingMode && mTrainingModeIndex == 0)
            {
                mToolboxHAL.SendFullResolutionImages = true;
            }
            else
            {
                mToolboxHAL.SendFullResolutionImages = false;
            }

            // On odd drawers the drawer closed event appears to come before tool detection summary
            // On even drawers the drawer closed event appears to come after tool detection summary
            bool inCameraSummaryModeA = prevOpenDrawer % 2 != 0;
            // Odd drawers report the closed state before the summary: drawer 3 gives 3 % 2 = 1, so
            // it is sent here.
            if (inCameraSummaryModeA) mToolboxHAL.TestChangeDrawerStateStatus(new DrawerStateChangeData(prevOpenDrawer, false, GoodDrawerScan, delayMs));

            // Builds the summary for the drawer that was just closed, because OpenDrawerNumber is
            // already -1 at this point.
            ToolDetectionSummaryData summary = new ToolDetectionSummaryData(prevOpenDrawer);
            // ToolData is set only when a drawer was opened with a DetectionMonitor present;
            // otherwise it is null here and the loop adds nothing.
            foreach (ToolDetectDataDisplay tdd in ToolData ?? Enumerable.Empty<ToolDetectDataDisplay>())
            {
                // In training mode, the signatures are ideal training ones picked by
                // TrainingModeIndex, not the detected signatures.
                if (IsTrainingMode)
                {
                    summary.Signatures.AddRange(GetTrainingModeSignatureData(tdd));
                }
                else
                {
                    summary.Signatures.AddRange(tdd.GetSignatureData());
                }
                // Tag regions are added only while tag display is enabled, and only for tools that
                // have tag data.
                if (EnableTagDisplay)
                {
                    TagRegionData tagData = tdd.GetTagData();
                    if (tagData != null)
                    {
                        summary.TagData.Add(tagData);
                    }
                }
            }            
            mToolboxHAL.TestToolDetectionSummary(summary);

            // Even drawers report the closed state after the summary: drawer 4 gives 4 % 2 = 0, so
            // it is sent here.
            bool inCameraSummaryModeB = prevOpenDrawer % 2 == 0;
            if (inCameraSummaryModeB) mToolboxHAL.TestChangeDrawerStateStatus(new DrawerStateChangeData(prevOpenDrawer, false, GoodDrawerScan, delayMs));
        }

        /// <summary>
        /// Maps the training selection to the argument of the ideal signature call. Indexes 0 and 1
        /// pass true, index 2 passes false, and index 3 passes true only for tools that are not
        /// pallets.
        /// </summary>
        private List<SignatureData> GetTrainingModeSignatureData(ToolDetectDataDisplay tdd)
        {
            switch (mTrainingModeIndex)
            {
                case 0:
                case 1:
                    return tdd.GetIdealTrainingSignature(true);
                case 2:
                    return tdd.GetIdealTrainingSignature(false);
                case 3:
                    return tdd.GetIdealTrainingSignature(tdd.mDetectData.IsPallet == false);
                default:
                    // Any other index throws, which aborts the close while the summary is being
                    // built, before it is sent.
                    throw new System.NotImplementedException($"TrainingModeIndex {mTrainingModeIndex} not implemented");
            }
        }

    }

}
