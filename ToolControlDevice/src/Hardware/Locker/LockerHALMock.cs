/*
 * Stands in for the locker hardware: one object implements every hardware interface, and its
 * interface-returning properties hand back the object itself. Sent commands complete on a
 * background task after short sleeps with a fixed two-byte response. Unlock and door-status
 * requests then raise DoorStatusUpdated, and relay commands raise PowerStripIsEnergizedChanged
 * based on the first payload byte. Tag reads sleep for the requested time and return the last
 * injected set, or throw when a failure is flagged. The tag reader interface turns null when set
 * to null and is restored by a successful reader initialization.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static ThingMagic.Gen2;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.RfidReader;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Locker
{
    public class LockerHALMock : ILockerHAL, ILockerHalBatteryControlBoard, IToolboxHalBatteryControlBoard,
        IHardwareCommandExecuter, ITagReader, IDoorStatusProvider, IBatteryStatusProvider
    {
        #region Property

        /// <summary>
        /// Last status sent, which DoorStatusRequest replays.
        /// </summary>
        private DoorStatusData mLastDoorStatus = new DoorStatusData(false, true, true);

        public bool InitWillSucceed { get; set; } = true;

        /// <summary>
        /// tag read data to return on next ReadTags call
        /// </summary>
        private RfidReadSet mNextReadData = new RfidReadSet(new List<string>(0));

        /// <summary>
        /// true to cause next ReadTags to throw an exception
        /// </summary>
        public bool SimulateReadFailureAtNextScan { get; set; } = false;

        /// <summary>
        /// The getter returns this instance; the setter throws.
        /// </summary>
        public ToolControlDevice.Hardware.DoorStatus.IDoorStatusProvider DoorStatusInterface { get => this; set => throw new NotSupportedException(); }

        private bool mTagReaderInterfaceIsGood = true;

        #endregion

        #region Event

        public event Action<DoorStatusData> DoorStatusUpdated;

        #endregion

        #region Mehthod

        public void Dispose()
        {
            Log.Write("Mock Dispose");
        }

        /// <summary>
        /// Each branch runs on a thread-pool task, so the caller regains control before
        /// ProcessResponse and Finished run. For the door commands, the status event follows 100 ms
        /// after Finished, so completion callbacks run before the door change is seen.
        /// </summary>
        public void SendCommandToDevice(IHardwareCommandProvider provider)
        {
            if (provider is UnlockDoorCommand)
            {
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(10);
                    provider.ProcessResponse(new byte[2]);
                    provider.Finished();
                    System.Threading.Thread.Sleep(100);
                    // Stored as the last status too, so a later DoorStatusRequest replays this
                    // unlocked state.
                    TestDoorStatusInterface(new DoorStatusData(true, false, true));
                });
            }
            else if (provider is DoorStatusRequestCommand)
            {
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(10);
                    provider.ProcessResponse(new byte[2]);
                    provider.Finished();
                    System.Threading.Thread.Sleep(100);
                    TestDoorStatusInterface(mLastDoorStatus);
                });
            }
            else if(provider is SetRelayStateCommand)
            {
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(10);
                    // This simulates the effect of turning off power to the power strip.
                    // Its reliant on the SetRelayStateCommand.CommandPayload (see GetCommandPayload)
                    // and isins't exactly how the hardware works.
                    if (provider.GetCommandPayload()[0] == 0)
                    {
                        PowerStripIsEnergizedChanged?.Invoke(false);
                    }
                    else
                    {
                        PowerStripIsEnergizedChanged?.Invoke(true);
                    }
                    // Here the power strip event is raised before the command completes, the
                    // reverse of the door branches.
                    provider.ProcessResponse(new byte[2]);
                    provider.Finished();
                });
            }
            else
            {
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(10); 
                    provider.ProcessResponse(new byte[2]);
                    provider.Finished();
                });
            }
        }

        public event Action<bool> PowerStripIsEnergizedChanged;

        /// <summary>
        /// Stores the status before raising the event, so a handler that requests status gets the
        /// new value. Handlers run on the caller's thread, which is a worker thread when this is
        /// called from SendCommandToDevice.
        /// </summary>
        public void TestDoorStatusInterface(DoorStatusData newStatus)
        {
            mLastDoorStatus = newStatus;
            DoorStatusUpdated?.Invoke(newStatus);
        }

        public IBatteryStatusProvider BatteryStatusInterface { get => this; set => throw new NotSupportedException(); }

        public event Action<BatteryControlStatus> BatteryStatusUpdated;

        /// <summary>
        /// Unlike GetTagReaderInitializer, this passes no OnTagReaderInitializeResult callback.
        /// </summary>
        public IHardwareInitializer GetInitializer(ToolControlSystem.Wcf.WcfDeviceParameters deviceParameters)
        {
            SetDefaultReaderConfig();
            return new HardwareInitializerMock(InitWillSucceed, null);
        }

        private void SetDefaultReaderConfig()
        {
            // Fixed settings stored through SetConfiguration, so CurrentSettings is non-null once
            // either initializer has been requested.
            var config = new RfidConfigSettings()
            {
                ReadPower = 3000,
                Session = Session.S1,
                Tari = Tari.TARI_25US,
                LinkFrequency = LinkFrequency.LINK250KHZ,
                UseDynamicQ = true,
                StaticQ = 7,
                TagEncoding = TagEncoding.M4,
                Target = Target.A,
                AntennaTargetSetting = RfidAntennaTargetSettings.AutoTargetAll,
                DefaultScanTimeMsecs = 8000,
            };
            SetConfiguration(config);
        }

        public IHardwareInitializer GetTagReaderInitializer()
        {
            SetDefaultReaderConfig();
            return new HardwareInitializerMock(InitWillSucceed, OnTagReaderInitializeResult);
        }

        /// <summary>
        /// Reports Success after one second on a background task.
        /// </summary>
        public void Shutdown(int removePowerSeconds, Action<CommandResults> callback)
        {
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1000);
                callback?.Invoke(CommandResults.Success);
            });
        }

        /// <summary>
        /// The failure check comes before the sleep, so a flagged read fails at once. The same
        /// RfidReadSet object is returned on every call until InjectTagReadData replaces it.
        /// </summary>
        public RfidReadSet ReadTags(int millisecToRead)
        {
            if (SimulateReadFailureAtNextScan)
            {
                throw new ThingMagic.ReaderException("Simulated read failure");
            }
            System.Threading.Thread.Sleep(millisecToRead);
            return mNextReadData;
        }

        public void InjectTagReadData(RfidReadSet data)
        {
            mNextReadData = data;
        }

        public string GetReaderInfo()
        {
            return "This is a software simulated RFID tag reader";
        }

        public void ConfigureRegion() { }

        public void SetConfiguration(RfidConfigSettings config)
        {
            CurrentSettings = config;
        }

        public RfidConfigSettings CurrentSettings { get; private set; }

        public IHardwareCommandExecuter SystemPowerControllerInterface { get => this; set { } }
        /// <summary>
        /// A null value marks the reader bad and makes the getter return null; any non-null value
        /// restores this instance, whatever object was passed.
        /// </summary>
        public ITagReader TagReaderInterface
        {
            get
            {
                if (mTagReaderInterfaceIsGood)
                {
                    return this;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    mTagReaderInterfaceIsGood = false;
                }
                else
                {
                    mTagReaderInterfaceIsGood = true;
                }
                Log.Write($"TagReaderInterface set in simulator.  InterfaceIsGood = {mTagReaderInterfaceIsGood}");
            }
        }

        /// <summary>
        /// Only a successful initialization restores the interface; a failed one leaves it as it
        /// was.
        /// </summary>
        private void OnTagReaderInitializeResult(ConditionInfo result)
        {
            if(result.Condition == ConditionCodes.Success)
            {
                TagReaderInterface = this;
            }
        }

        public void SetBatteryEjectMode(bool isEjectMode, Action<CommandResults> resultCallback)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The callback goes to UnlockDoorCommand, and about 100 ms after completion the unlocked
        /// status is raised.
        /// </summary>
        public void UnlockDoor(Action<CommandResults> callback)
        {
            SendCommandToDevice(new UnlockDoorCommand(callback));
        }

        public void DoorStatusRequest(Action<CommandResults> callback)
        {
            SendCommandToDevice(new DoorStatusRequestCommand(callback));
        }

        #endregion
    }
}
