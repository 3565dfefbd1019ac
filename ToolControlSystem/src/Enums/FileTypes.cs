namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Database File Upload from Admin Client to Service, or Download from Device to Service
    /// </summary>
    public enum FileTypes
    {
        /// <summary>
        /// Numbers are set by hand and have gaps, so a value that is not listed may still arrive.
        /// Never reuse a number for a new kind, because both ends must read the same number as the
        /// same file kind.
        /// </summary>
        TrainedDrawerImage = 2,
        FoamFile = 3,
        Log = 4,
        EmployeeImage = 12,
        DatabaseBackup = 13,
        UpdateAdminClient = 15,
        UpdateDevice = 16,
        FilesFromDevice = 21,
        /// <summary>
        /// Takes over from FoamFile, which keeps 3 so files already sent under that number still
        /// match.
        /// </summary>
        FoamFileNew = 25, // 25.5.0 Engineering Change: use of Map.Foam is obsoleted formerly FoamFile = 3
        WindowsEventsLog = 26,
        InventoryImage = 27,
        LicenseFile = 33,
        EmployeeBiometrics = 34,
        FaceTemplate = 35,
        /// <summary>
        /// Uses a new number rather than an old inactive one, so older data is never read as a
        /// verification image.
        /// </summary>
        VerificationImage = 36, //This value was previously LogArchive but it is inactive, I made a new number for Verification Images.
        SoundFileCustom = 37,
        SoundFileStatusWarning = 38,
        SoundFileVerification = 39,
        ArchiveImage = 40,
        ScheduledReport = 41, //used to send the InstantRecord record pdf blob and name over, wcf hosted by android devices now. 
        UpdateToolCrib = 42, // 9.0.5.9 add more update types to FileTypes
        ServicePreferences = 43,
        AdminClientPreferences = 44,
        DeviceServiceAccessCode = 45,
        DatabaseFile = 46,
        UploadedDeviceLog = 47,
        FirmwareConfig = 50,
        CameraFirmware = 51,
        LockBoardFirmware = 52,
        BatteryFirmware = 53,
        DrawerTrainingDiagnostics = 54,
        FoamFileAligned = 55,
        WirelessProfile = 56,
        PocketSignature = 57,
        DrawerData = 58,
        DeviceParameters = 59,
        ServiceKey = 60,
        DeviceKey = 61,
        EmployeeSignature = 62,
        ServiceKeyV9_0_5_X = 63,
        ToolKioskPreferences = 64,
        UpdateKiosk = 65,
        CameraCalibrationData = 66,
        InstallerLog = 67,
        ServiceJoinFiles = 68,
        UploadedDeviceDb = 69,
        UploadedWindowsEventLog = 70,
        UpdatePortal = 71,
        PortalImage = 72,
        PortalEmulatorImage = 73,
        EulaAcceptance = 74,
        Attachment = 75,
        DeviceConfigOverride = 76,
        DeviceConfigLog = 77,
        UploadedDeviceConfigLog = 78,
        DeviceRecoveryInfo = 79,
        UpdateAdminClientLocalUser = 80,
        BadgeScannerConfig = 81,
        ServiceID = 84,
        ServiceLog = 85,
        TransactionLog = 86,
        OutOfOrderTransactionLog = 87,
        ShelfDataFile = 88,
        Archive = 89,
        LogPackage = 90,
        SessionFile = 91,                   // a device session's recording
        VerificationImageCapture = 92,      // a camera image taken while a tool is verified
        WebCamUserPreferences = 93,         // the web camera chosen on a machine with several
        /// <summary>
        /// Kinds that the device's file transfer and the diagnostics device list name but that have
        /// no location in FileTypesLocator, so a request for one fails there as unsupported.
        /// </summary>
        EventLogZip = 94,
        EventLogCsv = 95,
        DynamicCsvEventLogTemp = 96,
        Tuning = 97,
        Setup = 98,
        ShiftDowntimeStats = 99,
        ShiftToolingStats = 100,
        ShiftToolingStatsV2 = 101,
        DeviceDowntime = 102,
        Maintenance = 103,
        MaintenanceLogo = 104,
        Printer = 105,
        GeneralSettings = 106,
        DeviceSetup = 107,
        SmtpSettings = 108,
        IesLog = 109,
        DataMatrix = 110,
        OperatorStatus = 111,
        OperatorStatusZip = 112,
        DynamicCsvEventLog = 113,
        CrashCounting = 114,
        VibrationMonitoring = 115,
        OrientationMonitoring = 116,
        MotorLoadMonitoring = 117,
        PneumaticLoadMonitoring = 118,
        HpvLoadMonitoring = 119,
        SpindleTimeStudyMatrix = 120,
        SpindleComparisonData = 121,
        DeviceBootConfigLog = 122,
        DeviceConfigUeLog = 123,
        ProgramTransactionRecord = 124,
        LedgerRadixFile = 125,
        LedgerToolFile = 126,
        LedgerRetrieveFile = 127,
        Issue = 128,
        DeviceBusinessSoftwareUpdate = 129,
        StationExe = 130,
        TabletUpdateInstaller = 131,
    }
}
