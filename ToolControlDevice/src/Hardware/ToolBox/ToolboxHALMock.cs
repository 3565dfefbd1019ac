/*
 * Simulates the toolbox hardware layer in memory. Every provider property returns this object, and
 * events are raised only by the Test methods or by mode changes. Commands are answered on
 * background tasks after short delays. The constructor builds one command executer and one
 * calibration entry per camera for a 4- or 6-camera serial number. Successful system mode changes,
 * as LockBehavior allows them, become the last commanded mode. Drawers opened while Unpowered are
 * remembered, and on the next successful move to Powered or PoweredLocked their stored trained
 * images are loaded and raised as one completed image set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.ToolBox
{
    public class ToolboxHALMock : ToolControlDevice.Hardware.Toolbox.IToolboxHAL
                                  ,ToolControlDevice.Hardware.BatteryControlBoard.IToolboxHalBatteryControlBoard
                                  , ToolControlDevice.Hardware.LockBoard.IHalLockBoard
                                  , ToolControlDevice.Hardware.LockBoard_PI.IHalLockBoard_PI
                                  , ToolControlDevice.Hardware.DrawerState.IDrawerStateChangeEventProvider
                                  , ToolControlDevice.Hardware.Interfaces.IToolDetectionSummaryEventProvider
                                  , ToolControlDevice.Hardware.Interfaces.IStitchedImageSetProvider
                                  , ToolControlDevice.Hardware.BatteryStatus.IBatteryStatusProvider
                                  , ToolControlDevice.Hardware.LockStatus.ILockStatusProvider
                                  , ToolControlDevice.Hardware.Interfaces.IHardwareCommandExecuter
                                  , IDisposable
    {
        /// <summary>
        /// Kept for building the trained drawer image file request when an image set is produced.
        /// </summary>
        private readonly string mSerialNumber;
        /// <summary>
        /// Separate executer instances for camera power and system power, replaceable through the
        /// setters.
        /// </summary>
        public ToolControlDevice.Hardware.Interfaces.IHardwareCommandExecuter CameraPowerControllerInterface { get; set; } = new HardwareCommandProviderMock() ;
        public ToolControlDevice.Hardware.Interfaces.IHardwareCommandExecuter SystemPowerControllerInterface { get; set; } = new HardwareCommandProviderMock();
        /// <summary>
        /// Replaced on every TestChangeDrawerStateStatus call and passed to
        /// DrawerStateChangedEvent.
        /// </summary>
        public ToolControlDevice.Hardware.DrawerState.DrawerStateChangeData DrawerStateStatus { get; private set; } = new DrawerState.DrawerStateChangeData();

        /// <summary>
        /// Set to true only by the LockBehavior setter, when ForceUnlocked is chosen while the last
        /// commanded mode is a locked one; nothing here resets it.
        /// </summary>
        public bool WasUnlockedAtStartupSticky { get; set; } = false;
        /// <summary>
        /// Normal answers lock queries from the last commanded mode; the two Force values override
        /// it and make conflicting mode changes fail.
        /// </summary>
        ToolboxHALMockLockBehaviors mLockBehavior = ToolboxHALMockLockBehaviors.Normal;
        /// <summary>
        /// When true, loaded trained images are scaled to twice their width and height before being
        /// sent.
        /// </summary>
        public bool SendFullResolutionImages { get; set; } = false;

        public bool SupportsSetSystemMode { get; set; } = true;

        /// <summary>
        /// Drawers opened while the last commanded mode is Unpowered, with no duplicates; cleared
        /// after any later successful change to a mode other than Unpowered.
        /// </summary>
        readonly List<int> mOpenedDrawersThisSessionList = new List<int>();
        /// <summary>
        /// Starts as Powered, so drawers opened before the first Unpowered command are not
        /// recorded.
        /// </summary>
        ToolControlHardware.Communication.Commands.SystemModes mLastCommandedMode = ToolControlHardware.Communication.Commands.SystemModes.Powered;

        /// <summary>
        /// Derives the camera count from the serial number and throws for counts other than 4 or 6;
        /// each calibration Offsets array has one value per camera, so the 4- or 6-entry table
        /// matches the count.
        /// </summary>
        public ToolboxHALMock( string serialNumber )
        {
            ToolControlSystem.DeviceInfo deviceInfo = ToolControlSystem.SerialNumberValidator.GetDeviceInfoFromSerialNumber( serialNumber );
            int numCameras = deviceInfo.NumCameras;
            if( numCameras != 4 && numCameras != 6 )
            {
                throw new NotImplementedException( "only 4 & 6 cameras implemented" );
            }
            bool is4CameraBenchtop = ( numCameras == 4 );

            this.mCameraSetInterface = new List<Interfaces.IHardwareCommandExecuter>();
            this.mCameraCalibrationDataSet = new List<CameraBoard.CameraCalibrationData>();
            this.mSerialNumber = serialNumber;
            var drawerCalibrationDataSet = new CameraBoard.CameraCalibrationData.DrawerCalibrationData[ 8 ]
            {
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 2,
                    FidSpacingInPixels = 42.922f,
                    Offsets = is4CameraBenchtop? new int[4] { 2, 902, 1815, 2740 } : new int[6] { -49, 1005, 2063, 3042, 3927, 4978 },
                    CanvasWidth = 1152,
                },
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 3,
                    FidSpacingInPixels = 39.703f,
                    Offsets = is4CameraBenchtop? new int[4]  {-25,805,1649,2504 } : new int[6] { -93,895,1887,2800,3620,4604  },
                    CanvasWidth = 1152,
                },
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 4,
                    FidSpacingInPixels = 37.02f,
                    Offsets = is4CameraBenchtop? new int[4]  { -53,719,1505,2301 } : new int[6]  { -134,796,1731,2588,3351,4277 },
                    CanvasWidth = 1152,
                },
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 5,
                    FidSpacingInPixels = 34.715f,
                    Offsets = is4CameraBenchtop? new int[4]  {-73,649,1386,2133  } : new int[6]  { -158,722,1607,2412,3123,4000  },
                    CanvasWidth = 1152,
                },
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 7,
                    FidSpacingInPixels = 30.723f,
                    Offsets = is4CameraBenchtop? new int[4]  { -108,529,1179,1840 } : new int[6]  { -220,575,1378,2100,2728,3520 },
                    CanvasWidth = 1152,
                },
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 9,
                    FidSpacingInPixels = 27.641f,
                    Offsets = is4CameraBenchtop? new int[4]  { -137,434,1018,1612 } : new int[6]  {-263,464,1201,1858,2419,3145  },
                    CanvasWidth = 1152,
                },
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 11,
                    FidSpacingInPixels = 25.059f,
                    Offsets = is4CameraBenchtop? new int[4]  { -160,356,884,1422 } : new int[6]  { -297,376,1059,1660,2166,2839  },
                    CanvasWidth = 1152,
                },
                new CameraBoard.CameraCalibrationData.DrawerCalibrationData()
                {
                    DrawerPosition = 14,
                    FidSpacingInPixels = 22.023f,
                    Offsets = is4CameraBenchtop? new int[4]  {-189,262,724,1196  } : new int[6] { -337,274,897,1438,1883,2495 },
                    CanvasWidth = 1152
             }
            };
            // Template for the per-camera entries added in the loop below.
            var calData = new CameraBoard.CameraCalibrationData()
            {
                NumSystemCameras = numCameras,
                NumToolboxDrawers = 8,
                DrawerCalData = drawerCalibrationDataSet
            };
            // All entries share the same DrawerCalData array by reference, so changing drawer data
            // through one camera's entry changes it for every camera.
            for( int i = 0; i < numCameras; i++ )
            {
                this.mCameraSetInterface.Add(new HardwareCommandProviderMock()  );
                // Each camera gets its own entry copied from calData, so the entries report
                // ids 1..numCameras.
                this.mCameraCalibrationDataSet.Add( new CameraBoard.CameraCalibrationData()
                {
                    NumSystemCameras = calData.NumSystemCameras,
                    NumToolboxDrawers = calData.NumToolboxDrawers,
                    DrawerCalData = calData.DrawerCalData,
                    CameraId = i+1
                } );
            }
        }
        /// <summary>
        /// Each provider property returns this object; assigning one throws NotSupportedException.
        /// </summary>
        public ToolControlDevice.Hardware.BatteryStatus.IBatteryStatusProvider BatteryStatusInterface
        {
            get
            {
                return this;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public event Action<BatteryStatus.BatteryControlStatus> BatteryStatusUpdated;

        /// <summary>
        /// Answered like any other command sent to the mock.
        /// </summary>
        public void SetBatteryEjectMode(bool isEjectMode, Action<Commands.CommandResults> resultCallback)
        {
            SendCommandToDevice(new Commands.SetBatteryEjectModeCommand(isEjectMode, resultCallback));
        }
        /// <summary>
        /// Raises BatteryStatusUpdated with the given status on the caller's thread.
        /// </summary>
        public void TestBatteryStatusUpdated( BatteryStatus.BatteryControlStatus status )
        {
            BatteryStatusUpdated?.Invoke( status );
        }

        public Interfaces.IStitchedImageSetProvider StichedImageProvider
        {
            get
            {
                return this;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public event Action<IEnumerable<CameraBoard.DrawerImageData>> ImageSetCompleted;
        /// <summary>
        /// Also used by SendSetSystemMode to deliver the loaded trained images.
        /// </summary>
        public void TestImageSetCompleted( IEnumerable<CameraBoard.DrawerImageData> imageSet )
        {
            this.ImageSetCompleted?.Invoke( imageSet );
        }

        public ToolControlDevice.Hardware.DrawerState.IDrawerStateChangeEventProvider DrawerStateChangeProvider
        {
            get
            {
                return this;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public event Action<DrawerState.DrawerStateChangeData> DrawerStateChangedEvent;
        /// <summary>
        /// An open drawer is recorded only while the last commanded mode is Unpowered; the state is
        /// stored before the event, so handlers reading DrawerStateStatus see the new data.
        /// </summary>
        public void TestChangeDrawerStateStatus( ToolControlDevice.Hardware.DrawerState.DrawerStateChangeData changeData )
        {
            Common.Log.Write( changeData.LogInfo() );
            if( this.mLastCommandedMode == ToolControlHardware.Communication.Commands.SystemModes.Unpowered && changeData.IsOpen)
            {
                if( !this.mOpenedDrawersThisSessionList.Contains( changeData.DrawerNumber ) )
                {
                    this.mOpenedDrawersThisSessionList.Add( changeData.DrawerNumber );
                }
            }

            this.DrawerStateStatus = changeData;
            this.DrawerStateChangedEvent?.Invoke( this.DrawerStateStatus );
        }

        public ToolControlDevice.Hardware.Interfaces.IToolDetectionSummaryEventProvider ToolDetectEventProvider
        {
            get
            {
                return this;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public event Action<CameraBoard.ToolDetectionSummaryData> ToolDetectionSummaryEvent;

        public void TestToolDetectionSummary(CameraBoard.ToolDetectionSummaryData data)
        {
            this.ToolDetectionSummaryEvent?.Invoke(data);
        }

        /// <summary>
        /// Raised only from the LockBehavior setter, when a forced state disagrees with what the
        /// last commanded mode implies.
        /// </summary>
        public event Action<bool> UnexpectedIsLockedStatusChange;
        public ToolControlDevice.Hardware.LockStatus.ILockStatusProvider LockStatusInterface
        {
            get
            {
                return this;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public ToolboxHALMockLockBehaviors LockBehavior
        {
            get
            {
                return this.mLockBehavior;
            }
            // Only a real change is acted on. ForceLocked while the last mode is not locked raises
            // true; ForceUnlocked while it is locked sets the sticky flag and raises false;
            // returning to Normal raises nothing. Handlers run before mLockBehavior is updated, so
            // they still read the old value.
            set
            {
                if( mLockBehavior != value )
                {
                    if( value == ToolboxHALMockLockBehaviors.ForceLocked )
                    {
                        if( !this.mLastCommandedMode.IsLockedMode() )
                        {
                            this.UnexpectedIsLockedStatusChange?.Invoke( true );
                        }
                    }
                    else if( value == ToolboxHALMockLockBehaviors.ForceUnlocked)
                    {
                        if( this.mLastCommandedMode.IsLockedMode() )
                        {
                            this.WasUnlockedAtStartupSticky = true;
                            this.UnexpectedIsLockedStatusChange?.Invoke( false );
                        }
                    }
                    mLockBehavior = value;
                }
            }
        }

        /// <summary>
        /// Hands this object to the helper, which drives the state change itself.
        /// </summary>
        public void SetSystemModeManaged(Interfaces.IDeviceChangeStateTransitionHelper helper)
        {
            helper.ChangeState(this);
        }

        /// <summary>
        /// Runs on a thread-pool task after 10 ms, so the callback and any image set arrive on that
        /// thread, not the caller's.
        /// </summary>
        public void SendSetSystemMode( ToolControlHardware.Communication.Commands.SystemModes newMode, Action<Commands.CommandResults> callback )
        {
            Task.Run( () =>
            {
                Thread.Sleep( 10 );
                Commands.CommandResults cmdResults = Commands.CommandResults.Success;
                switch( this.LockBehavior )
                {
                    case ToolboxHALMockLockBehaviors.Normal:
                        break;

                    // A forced state rejects any mode on the other side: ForceLocked fails
                    // non-locked modes, ForceUnlocked fails locked ones, and the result is Error.
                    case ToolboxHALMockLockBehaviors.ForceLocked:
                        if( !newMode.IsLockedMode() )
                        {
                            cmdResults = Commands.CommandResults.Error;
                        }
                        break;
                    case ToolboxHALMockLockBehaviors.ForceUnlocked:
                        if( newMode.IsLockedMode() )
                        {
                            cmdResults = Commands.CommandResults.Error;
                        }
                        break;
                    default:
                        throw new NotImplementedException( string.Format( "{0} not implemented", LockBehavior ) );
                }


                // Worked out before mLastCommandedMode is overwritten, because it compares the
                // previous mode: Unpowered followed by a successful Powered or PoweredLocked gives
                // true.
                bool changingToPoweredMode = ( this.mLastCommandedMode == ToolControlHardware.Communication.Commands.SystemModes.Unpowered )
                                             && ( ( newMode == ToolControlHardware.Communication.Commands.SystemModes.PoweredLocked )
                                                  || ( newMode == ToolControlHardware.Communication.Commands.SystemModes.Powered ) )
                                             && ( cmdResults == ToolControlDevice.Hardware.Commands.CommandResults.Success );

                // A failed command leaves the last commanded mode and the opened-drawer list
                // unchanged.
                if( cmdResults == Commands.CommandResults.Success )
                {
                    this.mLastCommandedMode = newMode;
                }

                // The caller gets the result before the one-second pause and the image loading
                // that follow.
                callback?.Invoke( cmdResults );

                if( cmdResults == Commands.CommandResults.Success )
                {
                    if( changingToPoweredMode )
                    {
                         Thread.Sleep( 1000 );

                        List<CameraBoard.DrawerImageData> imageSetCheckOut = new List<ToolControlDevice.Hardware.CameraBoard.DrawerImageData>();
                        // Each drawer opened while unpowered is looked up as a trained drawer
                        // image for this serial number; drawers without a file add nothing, and
                        // the event is still raised with whatever was found, even an empty list.
                        foreach (int drawerNum in mOpenedDrawersThisSessionList)
                        {                            
                            Bitmap bitmap = null;
                            var WcfFileTransferRequest = new ToolControlSystem.Wcf.WcfFileTransferRequest()
                            {
                                Type = ToolControlSystem.Enums.FileTypes.TrainedDrawerImage,
                                TypeIndex = drawerNum,
                                DownloadFromService = false,
                                SerialNumber = mSerialNumber
                            };
                            string imagePath = new ToolControlOperations.FileTransfer.FileTypesLocator(WcfFileTransferRequest, null, false).FullPath;

                            if (System.IO.File.Exists(imagePath))
                            {
                                byte[] bytes = System.IO.File.ReadAllBytes(imagePath);
                                using (var stream = new MemoryStream(bytes))
                                {
                                    var img = Image.FromStream(stream);
                                    if (SendFullResolutionImages)
                                    {
                                        // Doubles each dimension, so a 640 x 480 image becomes
                                        // 1280 x 960.
                                        bitmap = new Bitmap(img, new Size(img.Width * 2, img.Height * 2));
                                    }
                                    else
                                    {
                                        // Copies the image so the bitmap stays usable after the
                                        // MemoryStream is disposed.
                                        bitmap = new Bitmap(img);
                                    }
                                }
                            }

                            if (bitmap != null)
                            {
                                // The same bitmap instance is sent twice, once marked closed and
                                // once open, both with YOffset 0.
                                imageSetCheckOut.Add(new CameraBoard.DrawerImageData(bitmap, drawerNum, true));
                                imageSetCheckOut.Add(new CameraBoard.DrawerImageData(bitmap, drawerNum, false));
                            }
                        }
                        this.TestImageSetCompleted( imageSetCheckOut );
                        // Cleared after the set is raised, so the next unpowered session starts
                        // empty.
                        this.mOpenedDrawersThisSessionList.Clear();
                    }
                    else if (newMode != ToolControlHardware.Communication.Commands.SystemModes.Unpowered)
                    {
                        this.mOpenedDrawersThisSessionList.Clear();
                    }
                }
            } );
        }             
        public void Dispose()
        {
        }


        /// <summary>
        /// One executer per camera, filled by the constructor; the CameraSetInterface property
        /// returns this list itself.
        /// </summary>
        private readonly List<ToolControlDevice.Hardware.Interfaces.IHardwareCommandExecuter> mCameraSetInterface;
        private readonly List<ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData> mCameraCalibrationDataSet;
        public IEnumerable<Interfaces.IHardwareCommandExecuter> CameraSetInterface
        {
            get
            {
                return this.mCameraSetInterface;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public List<ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData> CameraCalibrationDataSet
        {
            get
            {
                return this.mCameraCalibrationDataSet;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns this object; unlike the other provider properties, assignment is silently
        /// ignored.
        /// </summary>
        public Interfaces.IHardwareCommandExecuter SetSystemModeInterface
        {
            get
            {
                return this;
            } set { }
        }

        /// <summary>
        /// Answers on a thread-pool task. Lock-state queries wait 250 ms, system mode commands go
        /// to SendSetSystemMode, and any other command waits 10 ms and receives two zero bytes
        /// before Finished.
        /// </summary>
        public void SendCommandToDevice(ToolControlDevice.Hardware.Interfaces.IHardwareCommandProvider provider)
        {
            if( provider is Commands.GetLockStateCommand )
            {
                Task.Run( () =>
                {
                    Thread.Sleep( 250 );
                    bool cmdResponse = true;
                    switch( this.mLockBehavior )
                    {
                        case ToolboxHALMockLockBehaviors.Normal:
                            // With no forced state, the last commanded mode decides whether the
                            // lock reads as locked.
                            cmdResponse = this.mLastCommandedMode.IsLockedMode();
                            break;
                        case ToolboxHALMockLockBehaviors.ForceLocked:
                            cmdResponse = true;
                            break;
                        case ToolboxHALMockLockBehaviors.ForceUnlocked:
                            cmdResponse = false;
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                    // 1 means locked and 0 unlocked, as GetLockStateCommand reads the byte.
                    byte lockByte = (byte)( cmdResponse ? 1 : 0 );
                    // The LB_2_Get_Lock_State form gets a five-byte response and the other form
                    // three bytes; the lock byte sits at index 2 in both.
                    if( ( provider as Commands.GetLockStateCommand ).LockBoardCommand == ToolControlHardware.Communication.Commands.HardwareCommands.LB_2_Get_Lock_State )
                    {
                        provider.ProcessResponse( new byte[] { 0, 0, lockByte, 0, 0 } );
                    }
                    else
                    {
                        provider.ProcessResponse( new byte[] { 0, 0, lockByte } );
                    }
                    provider.Finished();
                } );
            }
            else if( provider is Commands.SetSystemModeCommand )
            {
                var payload = provider.GetCommandPayload();
                // The first payload byte is read as the requested mode, and the result goes to the
                // provider's ResultsCallback.
                var newMode = (ToolControlHardware.Communication.Commands.SystemModes)payload[ 0 ];
                this.SendSetSystemMode( newMode, provider.ResultsCallback );
            }
            else
            {
                Task.Run( () =>
                {
                    Thread.Sleep( 10 );
                    provider.ProcessResponse( new byte[ 2 ] );
                    provider.Finished();
                } );
            }
        }

        /// <summary>
        /// Both parameters are ignored; the same initializer arguments are used every time.
        /// </summary>
        public ToolControlDevice.Hardware.Interfaces.IHardwareInitializer GetInitializer(ToolControlSystem.Wcf.WcfDeviceParameters deviceParameters, ToolControlSystem.Wcf.WcfConfig deviceConfig)
        {          
            return new HardwareInitializerMock( true, null );
        }

        /// <summary>
        /// Reports Success after one second on a thread-pool task; no state changes.
        /// </summary>
        public void ShutoffCameras(Action<Commands.CommandResults> callback)
        {
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                callback?.Invoke(Commands.CommandResults.Success);
            });
        }

        /// <summary>
        /// removePowerSeconds is ignored; like ShutoffCameras, it reports Success after one second
        /// on a background task.
        /// </summary>
        public void Shutdown( int removePowerSeconds, Action<Commands.CommandResults> callback )
        {
            Task.Run( () =>
            {
                Thread.Sleep( 1000 );
                callback?.Invoke( Commands.CommandResults.Success );
            } );
        }
    }
}
