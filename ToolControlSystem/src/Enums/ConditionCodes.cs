namespace ToolControlSystem.Enums;

/// <summary>
///     This needs to stay consistent with the Enterprise.dll version of this class
/// </summary>
public enum ConditionCodes
{
    /// <summary>
    ///     Just what it says
    /// </summary>
    Success,

    /// <summary>
    ///     Your generic error for any exception handling
    /// </summary>
    UndefinedError,

    /// <summary>
    ///     An unhandled exception occurred.
    /// </summary>
    UnhandledException,

    /// <summary>
    ///     This is an Instumentation condition code and can be used on any Instrumentation error but it is also used
    ///     by firmware, database packet and all updatables. Indicates that the program file is not present.
    /// </summary>
    ProgramFileMissing,

    /// <summary>
    ///     This is an Instumentation condition code and can be used on any Instrumentation error but it is also used
    ///     by firmware and database packet updatables. Indicates that program file is corrupt or not in the correct format.
    ///     ie. it is the wrong type of package or will not load into the processor program space. A return value of 4 also
    ///     means that the BitBoard LoadProgram logic has NotStarted the Programming Thread with the ProgMgr.
    /// </summary>
    ProgramFileFormatError,

    /// <summary>
    ///     This is an Instumentation condition code and can be used on any Instrumentation error but it is also used
    ///     by firmware and database packet updatables. Indicates that during the attempted programming, an unexpected
    ///     programming error was generated
    /// </summary>
    UnknownProgrammingError,

    /// <summary>
    ///     This is an Instumentation condition code but is also used by firmware updatables as well. Indicates that
    ///     during the attempted programming, it was determined that there is no instrument connected.
    /// </summary>
    ResponseTimeout,

    /// <summary>
    ///     This is an Instumentation condition code only indicates that during the attempted programming, it was determined
    ///     that
    ///     there is no instrument connected.
    /// </summary>
    InitialConnectionTimeout,

    /// <summary>
    ///     This is an Instumentation condition code only indicates that during the attempted programming, it was determined
    ///     that
    ///     there is no instrument connected on the expected port.
    /// </summary>
    ConnectionTimeout,

    /// <summary>
    ///     This is an Instumentation condition code, also used by firmware and package updatables. This condition indicates
    ///     that during a
    ///     file transfer, there is no instrument connected on the expected port. In addition if you are programming a
    ///     firmware
    ///     package, the return code of the processor being programmed could also generate this condition.
    /// </summary>
    InvalidFinalBootStatus,

    /// <summary>
    ///     Deprecated
    /// </summary>
    BadResponse,

    /// <summary>
    ///     Indicates that the user cancelled the programming of the system.
    /// </summary>
    ProcessCancelled,

    /// <summary>
    ///     Indicates that the programming sequence has attempted the programming operation 3 times on the same module and has
    ///     been unable to succeed and as a result is being aborted.
    /// </summary>
    ProgrammingAttemptsExceeded,

    /// <summary>
    ///     Used to indicate that the program search function could not find a program file for either the Platform or the Gui.
    /// </summary>
    NoDataFound,

    /// <summary>
    ///     Indicates that the device for which we would like to program the firmware is not available and was not open.
    /// </summary>
    SerialPortNotAvailable,

    /// <summary>
    ///     Camera: No initial status report in 60 seconds
    /// </summary>
    CameraInitialStatusReportTimeout,

    /// <summary>
    ///     Camera: Camera is not matched to a valid Outbound (gun) port or Inbound (Rack) port. You generally need new
    ///     hardware
    ///     depending on where it is set.
    /// </summary>
    UnconfiguredCamera,

    /// <summary>
    ///     Camera: NVM camera data does not match NVM system data.
    /// </summary>
    CameraSystemDataDoesNotMatch,

    /// <summary>
    ///     Camera: Camera detected in a port that is not allowed. Typically camera is plugged into a port that is
    ///     backwards
    /// </summary>
    UnexpectedCameraConnection,

    /// <summary>
    ///     Camera: Unable to color adjust the low level. You generally need new hardware
    /// </summary>
    CameraSubSystemInitFailed,

    /// <summary>
    ///     Camera: Low level timing init failed.
    /// </summary>
    CameraSyncTestFailed,

    /// <summary>
    ///     Camera: Camera Initial configuration failed
    /// </summary>
    CameraHardwareCommunicationFailed,

    /// <summary>
    ///     Camera: We do not have calibration data. You generally need new hardware
    /// </summary>
    CameraCalibrationRequired,

    /// <summary>
    ///     LockBoard: The C6000 core did not respond to a request to the board
    /// </summary>
    LockBoardTimeoutWaitingForResponse,

    /// <summary>
    ///     LockBoard: There was an error changing the system state
    /// </summary>
    StateChangeFailure,

    /// <summary>
    ///     LockBoard: Unable to connect to all the device interfaces
    /// </summary>
    LockBoardPowerDownAllCamerasFailure,

    /// <summary>
    ///     LockBoard: Hardware Error
    /// </summary>
    LockFailure,

    /// <summary>
    ///     LockBoard: Hardware Not initialized. Indicates failure with the hardware. Usually caused by running the software on
    ///     a
    ///     system that has no lock hardware.
    /// </summary>
    LockHardwareNotInitialized,

    /// <summary>
    ///     Database: Generic database failure.
    /// </summary>
    DatabaseFailure,

    /// <summary>
    ///     Database: Attempt to use database operation for which logged in user does not have permission
    /// </summary>
    DatabasePermissionsFailure,

    /// <summary>
    ///     Database: Failure to connect database server.
    /// </summary>
    DatabaseFailureServerConnect,

    /// <summary>
    ///     Database: Failure to connect to the specified database.
    /// </summary>
    DatabaseFailureDbConnect,

    /// <summary>
    ///     Database: Failure from attempting to login to the database server.
    /// </summary>
    DatabaseFailureLogin,

    /// <summary>
    ///     Database: Operation timeout. Generally is caused by a network traisk.
    /// </summary>
    DatabaseTimeout,

    /// <summary>
    ///     The gun time didn't match the timebase
    /// </summary>
    TimeMismatch,

    /// <summary>
    ///     URI does not follow proper pattern (can be due to network name resolution)
    /// </summary>
    InvalidUriFormat,

    /// <summary>
    ///     No network route to the given URI
    /// </summary>
    NoSuchHostFound,

    /// <summary>
    ///     External network is connected, but given URI is not running the service.
    /// </summary>
    ConnectionRefusedByHost,

    /// <summary>
    ///     No external connection routes are available
    /// </summary>
    NoExternalNetwork,

    /// <summary>
    ///     Cannot classify this socket fault, could be network, port or code
    /// </summary>
    UnknownSocketError,

    /// <summary>
    ///     Could be a bad client URI or a code error
    /// </summary>
    UnknownEndpointNotFoundError,

    /// <summary>
    ///     Https handshake error, secure port may not be configured
    /// </summary>
    PossibleCertificateError,

    /// <summary>
    ///     The Serial number parameter was not found in the tool exchange file.
    /// </summary>
    SerialNumberNotFound,

    /// <summary>
    ///     Customer sent an empty report
    /// </summary>
    ReportContainsNoHeaders,

    /// <summary>
    ///     Login Failed. Bad username and/or password.
    /// </summary>
    InvalidCredentials,

    /// <summary>
    ///     Login Failed. Non authorized use.
    /// </summary>
    InvalidPermissions,

    /// <summary>
    ///     General validation error. Generally we don't show the error to the user.
    /// </summary>
    ValidationFailure,

    /// <summary>
    ///     Expected service login with user account, but was not.
    /// </summary>
    NotLoggedIn,

    /// <summary>
    ///     Bad parameter passed to a function
    /// </summary>
    InvalidArgument,

    /// <summary>
    ///     Language config mismatch - may be missing culture files.
    /// </summary>
    InvalidCulture,

    /// <summary>
    ///     Passed a DeviceType that wasn't recognized.
    /// </summary>
    InvalidDeviceType,

    /// <summary>
    ///     Incorrect credentials or security for accessing important files/folders
    /// </summary>
    FilePermissionsError,

    /// <summary>
    ///     Path was too long
    /// </summary>
    PathTooLong,

    /// <summary>
    ///     We couldn't talk to the fileserver for some reason.
    /// </summary>
    FileServerNotAvailable,

    /// <summary>
    ///     Requested file not present on File Server.
    /// </summary>
    FileDoesNotExist,

    /// <summary>
    ///     Error copying file to cache area.
    /// </summary>
    ErrorSavingFileToCache,

    /// <summary>
    ///     Tried to call a device service and no device of that type was online.
    /// </summary>
    DeviceNotOnline,

    /// <summary>
    ///     Already running a command for that device.
    /// </summary>
    DeviceBusy,

    /// <summary>
    ///     Using a service that has autoreset enabled, but never called Initialized on the service.
    /// </summary>
    ServiceNotInitialized,

    /// <summary>
    ///     Tried to call a service we don't currently have a connection to
    /// </summary>
    ServiceNotRunning,

    /// <summary>
    ///     Calling service through object interface tells us the service should be considered shutdown.
    /// </summary>
    CommunicationException,

    /// <summary>
    ///     The service currently running has the wrong version
    /// </summary>
    IncorrectSoftwareVersion,

    /// <summary>
    ///     A software update file is present but the service needs to be restarted before it can be installed
    /// </summary>
    PendingSoftwareUpdate,

    /// <summary>
    ///     We don't have a valid service connection reference.
    /// </summary>
    NoServiceConnection,

    /// <summary>
    ///     WCF channel for service connection is NotStarted open.
    /// </summary>
    ChannelNotOpen,

    /// <summary>
    ///     Unexpected missing object.
    /// </summary>
    ObjectIsNull,

    /// <summary>
    ///     License hasn't been installed on the instrument.
    /// </summary>
    LicenseNotInstalled,

    /// <summary>
    ///     The server software has reached its licensed number of ToolCribs.
    /// </summary>
    LicenseToolCribAtMaximum,

    /// <summary>
    ///     Someone trying to submit a false license.
    /// </summary>
    LicenseSignatureInvalid,

    /// <summary>
    ///     License installed is for a different machine
    /// </summary>
    LicenseInstallationIdNoMatch,

    /// <summary>
    ///     License installed has expired
    /// </summary>
    LicenseExpired,

    /// <summary>
    ///     For physical lock keypads, we don't support them.
    /// </summary>
    UnsupportedGuiType,

    /// <summary>
    ///     Something we don't support but use an OO function to call for.
    /// </summary>
    NotImplemented,

    /// <summary>
    ///     Because we check for locker power removed before the remote pin is set, it looks like an open
    /// </summary>
    LockerDoorClosedWhileUnlocking,

    /// <summary>
    ///     Attempt to power a locker without opening the door first.
    /// </summary>
    LockerDoorNotOpened,

    /// <summary>
    ///     The locker hardware failed to power.
    /// </summary>
    LockerFailedToEnergize,

    /// <summary>
    ///     Hardware didn't respond properly to the unlock command
    /// </summary>
    LockerDidNotUnlock,

    /// <summary>
    ///     We need to attempt to lock the door again until it latches properly, so not an error log event, but we should return
    ///     a
    ///     closed condition code
    /// </summary>
    LockerDoorClosedNotLocked,

    /// <summary>
    ///     Like smart key on non-keypad system
    /// </summary>
    HardwareErrorDoesNotSupportLogin,

    /// <summary>
    ///     No hardware connected
    /// </summary>
    HardwareNotAvailable,

    /// <summary>
    ///     Hardware Error
    /// </summary>
    HardwareCommandFailed,

    /// <summary>
    ///     Hardware returned -1 code
    /// </summary>
    HardwareCommandTimeout,

    /// <summary>
    ///     Mode selected doesn't support login
    /// </summary>
    InitializationErrorPreventsOperation,

    /// <summary>
    ///     Stop service from starting up
    /// </summary>
    ServiceNotLicensed,

    /// <summary>
    ///     Specific to smart devices
    /// </summary>
    SmartDevicesNotLicensed,

    /// <summary>
    ///     Stop service from starting up
    /// </summary>
    DeactivatedDevice,

    /// <summary>
    ///     Our count of seats exceeds licence count, this means someone linked a lock to a new seat without removing from an
    ///     old
    ///     seat.
    /// </summary>
    LicensedToolCribSeatNotAvailable,

    /// <summary>
    ///     Database sync logic did not find the expected record in the incoming database file.
    /// </summary>
    MissingExpectedItem,

    /// <summary>
    ///     Database sync logic found a matching key but data didn't match.
    /// </summary>
    ExpectedItemMismatch,

    /// <summary>
    ///     Eval license, instead of distinct value, looking at date for expired date.
    /// </summary>
    ServiceDemoLicenseExpired,

    /// <summary>
    ///     Don't process further until service is restarted
    /// </summary>
    RestartRequired,

    /// <summary>
    ///     Expected printer information.
    /// </summary>
    PrinterNotConfigured,

    /// <summary>
    ///     Printer physically disconnected or sharing is unavailable.
    /// </summary>
    PrinterCommunicationError,

    /// <summary>
    ///     If https can't establish a protocol.
    /// </summary>
    HttpsCertificateNegotiationError,

    /// <summary>
    ///     Thrown when customer drops connection prior to end of file transfer.
    /// </summary>
    HostConnectionReset,

    /// <summary>
    ///     A method that should have retrieved data but failed is creating a default item which is valid enough for functions to
    ///     continue from.
    /// </summary>
    ContinueWithError,

    /// <summary>
    ///     We couldn't find the requested device. Even if it were offline, there should have been a record.
    /// </summary>
    DeviceNotFound,

    /// <summary>
    ///     Customer has legacy hardware
    /// </summary>
    LegacyHardwareDetected,

    /// <summary>
    ///     Indicates that the feature requesting to login as a swipe card does not support the scanners simulator mode.
    /// </summary>
    NoSimulatorSupport,

    /// <summary>
    ///     Specifies that the login service is not responding.
    /// </summary>
    ServiceConnectionFault,

    /// <summary>
    ///     An automatic logout after inactivity will be applied when allowed by restricted status
    /// </summary>
    PendingLogout,

    /// <summary>
    ///     Specifies that a diagnostic will not consider itself to have been run until one or more diagnostic tags are
    ///     scanned.
    /// </summary>
    DiagnosticTagNotScanned,

    /// <summary>
    ///     Specifies that the software is in an uninitialized state.
    /// </summary>
    SetupRequired,

    /// <summary>
    ///     File is not in expected format (used for report uploads)
    /// </summary>
    FileFormatError,

    /// <summary>
    ///     Foam not a certain file
    /// </summary>
    FoamFileError,

    /// <summary>
    ///     Used to convey server-side rejection of an API call without giving further details.
    /// </summary>
    Forbidden,

    /// <summary>
    ///     New password fails to meet criteria configured on the server.
    /// </summary>
    PasswordDoesNotMeetRequirements,

    /// <summary>
    ///     Api configuration notice used when the selection made by the user needs to be made again.
    /// </summary>
    RepeatSelection,

    /// <summary>
    ///     The UWP program uses feedback from the PW Device controller to detect if the door will close
    /// </summary>
    DoorWillNotClose,

    /// <summary>
    ///     The UWE program gets this when an unlock has been run, and we do not get a closed=false within a timeout
    /// </summary>
    DoorCloseNotRead,

    /// <summary>
    ///     Error communicating with device controller electronics such that it has to run the last scan operation again.
    /// </summary>
    RepeatScan,

    /// <summary>
    ///     Not enough tools in the total package
    /// </summary>
    RestockNeeded,

    /// <summary>
    ///     An error was encountered while attempting to deserialize the received data to a data object.
    /// </summary>
    DeserializationError,

    /// <summary>
    ///     The Platform sent a request for a service reset but the device was not configured for service time.
    /// </summary>
    DeviceNotUsingServiceTime,

    /// <summary>
    ///     Backup service time server cannot   be reached.
    /// </summary>
    ServiceTimeServerNotReachable,

    /// <summary>
    ///     User has pending changes and should   save them before continuing.
    /// </summary>
    UnsavedChanges,

    /// <summary>
    ///     EnvMon Sensor type not matching range
    /// </summary>
    SensorReportingWrongValue,

    /// <summary>
    ///     Fast boot idle line is active but should be off
    /// </summary>
    FastBootLineActive,

    /// <summary>
    ///     Fast boot idle line is still off after max boot delay reached
    /// </summary>
    FastBootLineInactive,

    /// <summary>
    ///     More than one instance of the same program running.
    /// </summary>
    DuplicateProgramInstance,

    /// <summary>
    ///     Detected tag scanner is unresponsive but must have scanner enabled.
    /// </summary>
    TagScannerUnresponsive,

    /// <summary>
    ///     The door sensor indicated a lack of support in hardware.
    /// </summary>
    LockerDoorNotOpenedStillUnlocked,

    /// <summary>
    ///     If employees can't have more status types, eg jade, in a 50 x 50 TC
    /// </summary>
    MaximumCountExceeded,

    /// <summary>
    ///     Deadlock occurred while processing a transaction and SQL did a process kill, calling code could retry, but
    ///     defaulting to
    ///     deadlock to indicate something that shouldn't happen
    /// </summary>
    DatabaseDeadlock,

    /// <summary>
    ///     Battery has a failed check.
    /// </summary>
    Battery_Data_Error,

    /// <summary>
    ///     Battery has a failed check.
    /// </summary>
    Battery_Charge_Error,

    /// <summary>
    ///     Battery has a failed check.
    /// </summary>
    Battery_Failure,

    /// <summary>
    ///     Confirm login or logout thread not complete before user navigates away by scanning tag or opening locker.
    /// </summary>
    InitializationNotComplete,

    /// <summary>
    ///     The badge reader must be set up before it can be used.
    /// </summary>
    BadgeReaderSetupRequired,

    /// <summary>
    ///     If a command tries to create a file that is already exists
    /// </summary>
    FileAlreadyExists,

    /// <summary>
    /// Disabled has no description of its own. Its position still fixes the numeric values of every
    /// later member.
    /// </summary>
    Disabled,

    /// <summary>
    ///     Drivesnapshot not letting firmware access the drives directly
    /// </summary>
    HardDriveDiskCacheNotDisabled,

    /// <summary>
    ///     If the local database file is corrupt
    /// </summary>
    DatabaseCorrupted,

    /// <summary>
    ///     Somewhere it is trying to adjust lock timing but software calling lacks necessary permissions.
    /// </summary>
    LockTimingAdjustRequired,

    /// <summary>
    ///     Battery detects problem with INA current support for firmware.
    /// </summary>
    Battery_Needs_Charge,

    /// <summary>
    ///     If FF indicates Service is too busy handle request.
    /// </summary>
    ServiceTooBusy,

    /// <summary>
    ///     An HD exists but it is too full to be read for critical functions.
    /// </summary>
    HardDriveAlmostFull,

    /// <summary>
    ///     Item not available.
    /// </summary>
    ItemNotAvailable,

    /// <summary>
    /// Feature, option, or piece of hardware is not supported by this configuration
    /// </summary>
    NotSupported,

    /// <summary>
    /// A foam layout could not be aligned to the drawer image.
    /// </summary>
    DrawerAlignmentFailed,

    /// <summary>
    /// The generated licence installation id fails validation.
    /// </summary>
    InvalidInstallationId,

    /// <summary>
    ///     Service address resolves, but no service is hosted on it (socket error 11004).
    /// </summary>
    Cc_EndpointNotFound,

    /// <summary>
    ///     A service call or connection attempt timed out.
    /// </summary>
    Cc_ServiceConnectionTimeout,

    /// <summary>
    ///     A service call was cancelled before it completed.
    /// </summary>
    Cc_WcfCancelException,

    /// <summary>
    ///     The service channel rejected the call as an invalid operation.
    /// </summary>
    Cc_WcfInvalidOperation,

    /// <summary>
    ///     The service cannot supply the requested item yet; the caller carries on without it.
    /// </summary>
    ServiceNotReady,

    /// <summary>
    ///     The service reports it was reconfigured, so the stored service secret no longer applies.
    /// </summary>
    ServiceReconfigured_0001,

    /// <summary>
    ///     Applying an update sent by the service failed.
    /// </summary>
    FailedUpdate,

    /// <summary>
    ///     The device could not get a valid license from the service while joining.
    /// </summary>
    DeviceLicenseInvalid,

    /// <summary>
    ///     The service refused the device access to its license file.
    /// </summary>
    DeviceLicenseUnauthorized,

    /// <summary>
    ///     The file getter could not use a file given by an explicit local path.
    /// </summary>
    InvalidLicense,

    /// <summary>
    ///     The service answered a file request without any data.
    /// </summary>
    BadData,

    /// <summary>
    ///     The service refused a file transfer because the device key is missing.
    /// </summary>
    FileTransferDeviceKeyAbsent,

    /// <summary>
    ///     The service rejected a file transfer request as invalid; a retry cannot succeed.
    /// </summary>
    FileTransferRequestInvalid,

    /// <summary>
    ///     A stored file exists but could not be read or parsed.
    /// </summary>
    FileTransferError,

    /// <summary>
    ///     The file exceeds the size allowed for the upload.
    /// </summary>
    FileTooLarge,

    /// <summary>
    ///     Support files installed by a separate installer are missing.
    /// </summary>
    MissingRequiredFiles,

    /// <summary>
    ///     Tools must be at a device location before the operation can run.
    /// </summary>
    NeedsLocationForTools,

    /// <summary>
    ///     Camera: the initializer was disposed or failed before it reported a result.
    /// </summary>
    IllegalState,

    /// <summary>
    ///     Camera: no camera answered on the unconfigured slot.
    /// </summary>
    CameraUnassignedCombinationNotDetected,

    /// <summary>
    ///     Camera: one or more cameras failed to initialize; the details list them.
    /// </summary>
    CalibrationError,

    /// <summary>
    ///     Camera: the master card application version does not match.
    /// </summary>
    MasterCardAppVersionMismatch,

    /// <summary>
    ///     Camera setup finished, but the application has to be restarted.
    /// </summary>
    HelpGreenRestartApplication,

    /// <summary>
    ///     Toolbox: a system mode change around the camera settings update failed.
    /// </summary>
    NoPower,

    /// <summary>
    ///     Camera: the camera did not connect over USB after it was powered on.
    /// </summary>
    UsbCommunicationsFailed,

    /// <summary>
    ///     The hardware does not support setting the system mode, so it needs an upgrade.
    /// </summary>
    UpgradeNeeded,

    /// <summary>
    ///     The hardware layer reports a pairing error on a device that is not connected.
    /// </summary>
    HalNotConnectedDeviceWithPairingError,

    /// <summary>
    ///     The RFID reader could not be configured.
    /// </summary>
    InvalidConfiguration,

    /// <summary>
    ///     LockBoard: the board did not answer the initial boot status query.
    /// </summary>
    DeviceIsInErrorState,

    /// <summary>
    ///     LockBoard: the command was rejected because of the door state.
    /// </summary>
    LockDeviceInDoorStateError,

    /// <summary>
    ///     LockBoard: the command was rejected because of the current system mode.
    /// </summary>
    LockBadSystemModeState,

    /// <summary>
    ///     The toolbox could not be secured because a drawer is open.
    /// </summary>
    DrawerOpen,

    /// <summary>
    ///     Drawer training: a tool in the foam file has no pocket in the drawer.
    /// </summary>
    NoPocketSignatureForItem,

    /// <summary>
    ///     Drawer training: the number of regions changed, so the old signature cannot be merged.
    /// </summary>
    DetectedRegionCountChangedWithIncrementalMergeEnabled,

    /// <summary>
    ///     Login ended without success: a step was declined, cancelled or unavailable.
    /// </summary>
    CompleteFail,

    /// <summary>
    ///     Login was requested for a user who is already logged in.
    /// </summary>
    UserAlreadyLoggedIn,

    /// <summary>
    ///     Login succeeded, but with a hardware error.
    /// </summary>
    OperationSucceededWithErrors,

    /// <summary>
    ///     Login refused: the employee is not permitted at this device.
    /// </summary>
    DeviceDoesNotHavePermission,

    /// <summary>
    ///     Login refused for a condition that carries its own description.
    /// </summary>
    ConditionWithCustomDescription,

    /// <summary>
    ///     Login refused: the employee has to check tools in first.
    /// </summary>
    EmployeeCheckedOutTool,

    /// <summary>
    ///     Login refused: the employee has to check tools out first.
    /// </summary>
    EmployeeCheckedInTool
}
