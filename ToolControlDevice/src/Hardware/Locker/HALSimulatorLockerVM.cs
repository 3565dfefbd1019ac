/*
 * Backs a simulator panel that drives a LockerHALMock in place of real locker hardware. The door
 * open and close commands push door states into the mock through TestDoorStatusInterface. The
 * mock's DoorStatusUpdated event flows back to set DoorIsOpen, which in turn decides which
 * commands can run. Opening the door, or entering manual tag editing, reloads the tools active at
 * the device's location from the database into ToolData. Closing the door, or leaving manual
 * editing, injects the tags of tools not marked absent as the mock's next read result, while the
 * error toggles write straight through to flags on the mock.
 */
using Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Locker
{
    public class HALSimulatorLockerVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// While true, both door commands report that they cannot execute, so the door state stays
        /// fixed while IsAbsent flags are being edited.
        /// </summary>
        private bool mManuallyEditingTags;
        private bool mDoorIsOpen = false;
        /// <summary>
        /// Defaults to true, so each simulated door close adds a diagnostic tag to the injected
        /// read set unless it is turned off.
        /// </summary>
        private bool mIncludeDiagnosticTag = true;
        private bool mSimulateScanError = false;
        private bool mNoLockAtDoorCloseError = false;
        private bool mReaderInitError = false;
        /// <summary>
        /// Starts true and follows the mock's relay state through OnPowerStripIsEnergizedChanged;
        /// setting it here does not reach the mock.
        /// </summary>
        private bool mPowerStripIsActive = true;

        private ObservableCollection<LockerDetectDataDisplay> mToolData;
        private LockerHALMock mLockerHAL;
        private IDeviceInfo mInfo;

        public ICommand OpenDoorCommand { get; }
        public ICommand CloseDoorCommand { get; }
        public ICommand ManualTagChangeCommand { get; }

        /// <summary>
        /// The door commands never set this directly; it changes only when the mock raises
        /// DoorStatusUpdated, and every CanExecute check reads it.
        /// </summary>
        public bool DoorIsOpen
        {
            get => mDoorIsOpen;
            set
            {
                mDoorIsOpen = value;
                OnPropertyChanged(nameof(DoorIsOpen));
            }
        }

        public bool ManuallyEditingTags
        {
            get => mManuallyEditingTags;
            set
            {
                mManuallyEditingTags = value;
                OnPropertyChanged(nameof(ManuallyEditingTags));
            }
        }

        public bool IncludeDiagnosticTag
        {
            get => mIncludeDiagnosticTag;
            set
            {
                mIncludeDiagnosticTag = value;
                OnPropertyChanged(nameof(IncludeDiagnosticTag));
            }
        }

        /// <summary>
        /// Copies the value onto the mock, whose ReadTags then throws instead of returning tags;
        /// the mock never clears the flag itself, so reads keep failing until this is turned off.
        /// </summary>
        public bool SimulateScanError
        {
            get => mSimulateScanError;
            set
            {
                mSimulateScanError = value;
                mLockerHAL.SimulateReadFailureAtNextScan = value;
                OnPropertyChanged(nameof(SimulateScanError));
            }
        }

        /// <summary>
        /// Read only at door close, where the inverse is passed as the second DoorStatusData
        /// constructor argument.
        /// </summary>
        public bool NoLockAtDoorCloseError
        {
            get => mNoLockAtDoorCloseError;
            set
            {
                mNoLockAtDoorCloseError = value;
                OnPropertyChanged(nameof(NoLockAtDoorCloseError));
            }
        }

        /// <summary>
        /// Stored inverted on the mock as InitWillSucceed, which decides the outcome of the
        /// initializers the mock hands out afterwards.
        /// </summary>
        public bool ReaderInitError
        {
            get => mReaderInitError;
            set
            {
                mReaderInitError = value;
                mLockerHAL.InitWillSucceed = !value;
                OnPropertyChanged(nameof(ReaderInitError));
            }
        }

        public bool PowerStripIsActive
        {
            get => mPowerStripIsActive;
            set
            {
                mPowerStripIsActive = value;
                OnPropertyChanged(nameof(PowerStripIsActive));
            }
        }

        /// <summary>
        /// Null until a door open or the start of a manual edit loads it, and each load replaces
        /// the whole collection instead of editing it.
        /// </summary>
        public ObservableCollection<LockerDetectDataDisplay> ToolData
        {
            get => mToolData;
            private set
            {
                mToolData = value;
                OnPropertyChanged(nameof(ToolData));
            }
        }

        /// <summary>
        /// The mock's events keep a reference to this instance through its handlers, so Dispose
        /// must be called to detach them.
        /// </summary>
        public HALSimulatorLockerVM(LockerHALMock lockerHAL, IDeviceInfo info)
        {
            mLockerHAL = lockerHAL;
            mLockerHAL.DoorStatusUpdated += OnDoorStatusUpdated;
            mLockerHAL.PowerStripIsEnergizedChanged += OnPowerStripIsEnergizedChanged;
            mInfo = info;

            OpenDoorCommand = new SimpleCommand()
            {
                CanExecuteDelegate = x => OpenDoorCommandCanExecute(),
                ExecuteDelegate = x => OpenDoorCommandExecute(),
            };

            CloseDoorCommand = new SimpleCommand()
            {
                CanExecuteDelegate = x => CloseDoorCommandCanExecute(),
                ExecuteDelegate = x => CloseDoorCommandExecute(),
            };

            ManualTagChangeCommand = new SimpleCommand()
            {
                CanExecuteDelegate = x => ManualTagChangeCommandCanExecute(),
                ExecuteDelegate = x => ManualTagChangeCommandExecute(),
            };
        }

        private void OnPowerStripIsEnergizedChanged(bool isEnergized)
        {
            PowerStripIsActive = isEnergized;
        }

        public void Dispose()
        {
            mLockerHAL.DoorStatusUpdated -= OnDoorStatusUpdated;
            mLockerHAL.PowerStripIsEnergizedChanged -= OnPowerStripIsEnergizedChanged;
        }

        /// <summary>
        /// A null status is ignored and leaves DoorIsOpen unchanged.
        /// </summary>
        private void OnDoorStatusUpdated(DoorStatusData status)
        {
            if (status != null)
            {
                DoorIsOpen = !status.IsClosed;
            }

        }

        /// <summary>
        /// For example, three loaded tools with one marked absent and one without a tag yield one
        /// tag, plus the diagnostic tag when it is enabled. The read data is injected before the
        /// door status is raised, so a scan started from a DoorStatusUpdated handler already sees
        /// the new tags.
        /// </summary>
        private void CloseDoorCommandExecute()
        {
            Log.Write("User input - simulate closed door");

            var tags = ToolData.Where(td => !td.IsAbsent && td.Tag != null).Select(td => td.Tag).ToList();
            if (IncludeDiagnosticTag)
            {
                var tag = mInfo.DeviceParameters.RfidDiagnosticTag;
                if (tag != null)
                {
                    tags.Add(tag);
                }
                else
                {
                    // Fallback used when the device parameters carry no diagnostic tag.
                    tags.Add("D1A6");
                }
            }

            mLockerHAL.InjectTagReadData(new RfidReadSet(tags));
            mLockerHAL.TestDoorStatusInterface(new DoorStatusData(false, !NoLockAtDoorCloseError, true));
        }

        private bool CloseDoorCommandCanExecute() => DoorIsOpen && !ManuallyEditingTags;

        private void OpenDoorCommandExecute()
        {
            Log.Write("User input - simulate open door");

            // Sends an all-false status; DoorIsOpen then changes through OnDoorStatusUpdated
            // before the tool list is reloaded.
            mLockerHAL.TestDoorStatusInterface(new DoorStatusData(false, false, false));

            List<ToolDisplay> toolData;
            using(var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                toolData = new ToolControlDatabase.Update.ToolsDb(conn, false).DisplayGetActiveForLocation(mInfo.DeviceLocation.Id);
            }
            // The connection has already been disposed at this point. Each issued tool starts
            // marked absent (see LockerDetectDataDisplay), so it is left out of the next injected
            // read.
            ToolData = new ObservableCollection<LockerDetectDataDisplay>(toolData.Select(t => new LockerDetectDataDisplay(t)));

        }

        private bool OpenDoorCommandCanExecute() => !DoorIsOpen && !ManuallyEditingTags;

        /// <summary>
        /// Entering edit mode reloads the tools so their IsAbsent flags can be edited; leaving it
        /// injects the tags still present. Unlike a door close, no diagnostic tag is added and no
        /// door status is sent.
        /// </summary>
        private void ManualTagChangeCommandExecute()
        {
            Log.Write("User input");

            ManuallyEditingTags = !ManuallyEditingTags;
            if (ManuallyEditingTags)
            {
                List<ToolDisplay> toolData;
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    toolData = new ToolControlDatabase.Update.ToolsDb(conn, false).DisplayGetActiveForLocation(mInfo.DeviceLocation.Id);
                }
                ToolData = new ObservableCollection<LockerDetectDataDisplay>(toolData.Select(t => new LockerDetectDataDisplay(t)));
            }
            else
            {
                mLockerHAL.InjectTagReadData(new RfidReadSet(ToolData.Where(td => !td.IsAbsent && td.Tag != null).Select(td => td.Tag)));
            }
        }

        /// <summary>
        /// Editing is allowed only while the door is closed.
        /// </summary>
        private bool ManualTagChangeCommandCanExecute() => !DoorIsOpen;

    }
}
