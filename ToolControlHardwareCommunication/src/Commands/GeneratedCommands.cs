using System;

namespace ToolControlHardware.Communication.Commands {
  /// <summary>
  /// Values are numeric wire codes, so renumbering or reordering a member changes the protocol.
  /// </summary>
  public enum HardwareCommands { // This is also defined in My_Boot_Declarations_wp.h Make sure codes are updated in both places.
    Reserved = 0,
    DrawerROIData = 1,
    SetSystemMode = 2,
    TrainDrawerROIs = 3,
    DefineROI = 4,
    BoxStatus = 5,
    LockBox = 6,
    SetCameraPowerState = 7,
    CameraHealth = 8,
    LockBoardHealth = 9,
    BadDrawerScanFault = 10,
    CameraEcho = 11,
    TakeImage = 12,
    /// <summary>
    /// Obsolete members use error:true, so any reference to them fails to compile, while the
    /// numbers stay reserved and must not be reused for new commands.
    /// </summary>
    [Obsolete("Available on camera but not used", error:true)]
    DewarpData = 13,
    [Obsolete("Obsolete", error:true)]
    RCPData = 14,
    [Obsolete("Obsolete", error:true)]
    TakeCalibrationImage = 15,
    ArchiveImage = 16,
    SetSystemLEDs = 17,
    SendCalData = 18,
    BurnCameraWindowData = 19,
    SetCameraID = 20,
    SetSystemConfiguration = 21,
    SetCameraDrawerData = 22,
    SetCanvasOffsets = 23,
    /// <summary>
    /// 24 and 41 are unassigned, so values read from the wire cannot be assumed to be defined
    /// members; Enum.IsDefined tells them apart.
    /// </summary>
    ArchiveImageTransferComplete = 25,
    SetAuditImageOptions = 26,
    SetCameraDebugOptions = 27,
    ToolHistogramBitmap = 28,
    SetOperationalOptions = 29,
    [Obsolete("Replaced with ReportDewarpTableAverages", error:true)]
    ReportDewarpTable = 30,
    ReportCalibrationData = 31,
    ArchiveJPEG = 32,
    SetSerialNumber = 33,
    CameraShutdown = 34,
    HardwareTest = 35,
    SetCutInValues = 36,
    RequestBatteryControlStatus = 37,
    BatteryControlStatusResponse = 38,
    ReadChargerRegister = 39,
    [Obsolete("in camera code, but doesn't look like it works", error:true)]
    ReacquireDotLocation = 40,
    SetPowerState = 42,
    FrontButtonPress = 43,
    BatteryEjectMode = 44,
    RequestLockStatus = 45,
    SetLockSwitchCount = 46,
    DoorStatus = 47,
    RelayState = 48,
    [Obsolete("never used", error:true)]
    SetTagParameters = 49,
    ReportTagData = 50,
    ReportErrorState = 51,
    ReportDewarpTableAverages = 52,
    SendDewarpTableAverages = 53,
    /// <summary>
    /// Boot-loader request codes jump to 89-93 and must keep these values, since each response
    /// below is built by setting bit 0x8000 on them.
    /// </summary>
    GetBootStatus = 89, //= BL_NEW_0x59
    FlashErase = 90, //= BL_ERASE_0x5a,
    FlashProgram =  91, //= BL_DNLD_0x5b,
    BootLoaderExecute = 92, //= BL_EXECUTE_0x5c,
    SelfUpdate = 93, // BL_SELF_UPDATE 
    
    [Obsolete("obsolete", true)]
    SendImage = 0x0104,

    /// <summary>
    /// Each boot-loader response is its request code with bit 0x8000 set, e.g. GetBootStatus 0x59
    /// (89) | 0x8000 = 0x8059, so a response maps back to its request by clearing that bit.
    /// </summary>
    ReportBootStatus = 0x8059, //= BL_NEW_RSP_BIT  | BL_NEW_0x59,   
    FlashEraseResponse = 0x805a, //= BL_ERASE_RSP_BIT | BL_ERASE_0x5a,
    FlashProgramResponse = 0x805b, //= BL_DNLD_RSP_BIT  | BL_DNLD_0x5b,
    BootLoaderExecuteResponse = 0x805c, //= BL_EXECUTE_RSP_BIT   | BL_EXECUTE_0x5c,
    
    /// <summary>
    /// ResponseCmd, the boot-loader responses and SendImage exceed one byte, so command codes need
    /// a 16-bit field; 0xFFFE still fits in two bytes.
    /// </summary>
    ResponseCmd = 0xFFFE,
    /// <summary>
    /// Sent by a camera and not used by the device; no board here confirms the number.
    /// </summary>
    CAM_Image_Capture_No_ROI = 54,
    /// <summary>
    /// Lock state request of the second lock board, named by ToolboxHALMock; no board here
    /// confirms its number.
    /// </summary>
    LB_2_Get_Lock_State = 55,
  };

  /// <summary>
  /// Addressing IDs are grouped by high nibble: lock board 0x01, cameras 0x11-0x16, battery board
  /// and packs 0x20-0x28, motherboard 0x30.
  /// </summary>
  public enum PeripheralIds { // This is also defined in My_Boot_Declarations_wp.h Make sure codes are updated in both places.
    LockBoard = 1,
    Camera01 = 17,
    Camera02 = 18,
    Camera03 = 19,
    Camera04 = 20,
    Camera05 = 21,
    Camera06 = 22,
    BatteryControlBoard = 32,
    Battery01 = 33,
    Battery02 = 34,
    Battery03 = 35,
    Battery04 = 36,
    Battery05 = 37,
    Battery06 = 38,
    BatteryUPS01 = 39,
    BatteryUPS02 = 40,
    PC_Motherboard = 48,
};
  /// <summary>
  /// Board IDs in responses use a different numbering from PeripheralIds, e.g. Camera01 is 2 here
  /// but 17 there, so the two enums must not be cast into each other.
  /// </summary>
  public enum HardwareResponseBoardIds {
    LockBoard = 0,
    PC_Motherboard = 1,
    Camera01 = 2,
    Camera02 = 3,
    Camera03 = 4,
    Camera04 = 5,
    Camera05 = 6,
    Camera06 = 7,
    /// <summary>
    /// The battery control board has 0x20 in both this enum and PeripheralIds, unlike every other
    /// board.
    /// </summary>
    BatteryControlBoard = 0x20,
  };

  /// <summary>
  /// Response codes must stay within 0-0xFFFF.
  /// </summary>
  public enum HardwareResponseCodes { // Defaults to integer. Max value is 2 bytes.
    Success = 0x00, // Default response code
    BadParameter = 0x09, // Actually this is what we got for trying to set blue lighting mode, but the command failed
    TooShort = 0x10, //  Comm driver: buffer does not contain enough data to fill the header.
    WrongHeader = 0x11, //  Comm driver: message header did not match expected value  (0x55AA)
    WrongSize = 0x12, // Comm driver: buffer is not large enough to contain a complete response with the data length specified 
    BadChecksum = 0x13, // Comm driver returns this code when checksum fails                                                          Command processor returns this code when the checksum is incorrect    
    BadCommand = 0x14, // Command processor returns this code when a command sent to it is unrecognized or not valid for the board   
    BadData = 0x15, //  Command processor returns this code when the data length is not correct for the command                    
    FlashError = 0x16, //   Platform has encountered an internal error during a flash operation                                        
    CameraObstructed = 0x17, //  AutoDots failure. Camera code returns this code when the camera image is too dark             
    VelocityError = 0x18, // AutoDots failure. Camera code returns this code when there are too few dots in the image       
    CameraFault = 0x19, //  Platform has error communicating with the camera                                                          
    LightingError = 0x1A, // Platform encountered an error setting lighting state                                                                
    LockFailure = 0x1B, // Lock failure BPC: Check open sensor and unlock if detected and perform another lock attempt during system startup.
    [Obsolete]
    LockOverride = 0x1C, //  Not Used
    IllegalContext = 0x1D, // Lock board command processor could not complete a command based on current state of the board.
    NonBootMode = 0x1E, // Command processor returns this code when the camera is running non-boot firmware but a command requires it to be in boot mode  
    StateChangeFailure = 0x1F,// Lock board command processor could not apply a system mode change
    Busy = 0x20, // Lock board command processor is busy and cannot accept a new command right now, try again.
    LockBoardTimeout = 0x21, // PC has not communicated with lockboard frequently enough. Used internally in PC code.
    [Obsolete]
    LockReleased = 0x22, // Not used
    UnlockFailed = 0x23, // After a valid lock command is sent from the PC, the lock board will report this if the lock status reports closed.
    CommFailure = 0x24, // PC was not able to establish communication with a peripheral 
    BoxUnlocked = 0x25, // Command was processed, but hardware did not complete the unlocking sequence
    BoxLocked = 0x26, // Command was processed, but hardware did not complete the locking sequence
    NotSupported = 0x27, // Feature is not supported on current hardware
    /// <summary>
    /// 0xFF is the highest code in this set, above the 0x00-0x29 range used by the others.
    /// </summary>
    Unhandled = 0xFF, // Camera hungup
    /// <summary>
    /// Lock board rejections named by the toolbox's lock diagnostics; no board here confirms
    /// their numbers.
    /// </summary>
    LockBoardResponseDeviceInDoorStateError = 0x28,
    LockBoardResponseSystemModeStateError = 0x29
  };

  public static class SetCameraPowerStateDataFields {
    /// <summary>
    /// Values start at 1, so a zero mode byte matches no member.
    /// </summary>
    public enum SetCameraPowerStateMode {
      Sleep = 0x01,
      On = 0x02,
      Off = 0x03
    };

    /// <summary>
    /// 0xFF in the camera field addresses every camera at once rather than a single ID.
    /// </summary>
    public const int APPLY_TO_ALL_CAMERAS = 0xFF;
  }
  public enum PeripheralHealthCodes {
    Reserved = 0,
    FirmwareVersion = 1,
    SystemClockRegister = 2,
    Temperature = 0x18,
    ChargeLevel = 0x19,
    ChargeCapacity = 0x1A,
    StatusLow = 0x20,
    StatusHigh = 0x21,
    HardwareVersion = 0x40,
    ManufactureDate = 0x41,
    SerialNumber = 0x42,
    /// <summary>
    /// The battery control board's report codes; no board here confirms their numbers.
    /// </summary>
    HealthReportMessageFormat,
    ConnectedBatteryStatusBitmap,
    UsbPortStatus
  }
  /// <summary>
  /// These codes match neither PeripheralIds nor PeripheralHealthCodes: chargers use 1-4 and
  /// batteries 0x11-0x18, e.g. Battery1 is 0x11 here but 33 as a peripheral ID.
  /// </summary>
  public enum SMBusCommErrorCodes {
    Reserved = 0,
    Charger1 = 1,
    Charger2 = 2,
    Charger3 = 3,
    ChargerUPS = 4,
    Battery1 = 0x11,
    Battery2 = 0x12,
    Battery3 = 0x13,
    Battery4 = 0x14,
    Battery5 = 0x15,
    Battery6 = 0x16,
    BatteryUPS01 = 0x17,
    BatteryUPS02 = 0x18
  }
  /// <summary>
  /// Codes here are separate from HardwareResponseCodes, e.g. LockFailure is 1 here but 0x1B there.
  /// </summary>
  public enum ReportErrorStateErrors  { // This is also defined in My_Boot_Declarations_wp.h Make sure codes are updated in both places.
    Reserved = 0,
    LockFailure = 1,
    UnlockFailure = 2,
    SpontaneousUnlock = 3,
    SpontaneousLock = 4,
    CameraUnresponsive = 5,
    SMBusCommError = 6,
    /// <summary>
    /// Reported by the lock board and only logged; no board here confirms their numbers.
    /// </summary>
    BoxClosedHotReboot,
    DoorJiggleEnabled,
    IndicatorLEDOutOfRange
  }
  public enum SystemModes {
    Production = 0,
    MaintenanceUnlocked = 1,
    MaintenanceLocked = 2,
    Suspend = 3,
    Sleep = 4,
    Powerdown = 5,
    /// <summary>
    /// The modes below are named by the toolbox code and its ToolboxHALMock; no board here
    /// confirms their numbers.
    /// </summary>
    Idle = 6,
    Closed = 7,
    Training = 8,
    Calibration = 9,
    UNMANAGED = 10,
    Powered = 11,
    Unpowered = 12,
    PoweredLocked = 13,
    ToolBoxSecuredRequest = 14,
    ToolBoxUnlockRequest = 15,
    ToolBoxLockRequest = 16
  }
}
