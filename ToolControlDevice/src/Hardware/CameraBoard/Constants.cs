namespace ToolControlDevice.Hardware.CameraBoard
{
    public enum CameraHardwareSlots
    {
        Unconfigured   = 0,
        Master =  1,
        Slave1 =  2,
        Slave2 =  3,
        Slave3 =  4,
        Slave4 =  5,
        Caboose=  6,
    }


    public enum CameraSystemConfigurations
    {
        UnconfiguredSystem =  0,
        FourCameraSystem   =  1,
        SixCameraSystem    =  2,
    }

    public enum ImageResolutionSettings
    {
        FullResolution = 0,
        HalfResolution = 1,
    }

    public enum CameraHealthCodes
    {
        Reserved                =  0,   // Reserved
        FirmwareVersion         =  1,   // Camera firmware version
        SerialNumberLSB         =  2,   // Camera ID number - least significant byte
        SerialNumberMSB         =  3,   // Camera ID number - most significant byte
        BoardVersion            =  4,   // Camera board version

        C3_3VMonitor            = 16,   // 3.3v supply voltage monitor
        C1_8VMonitor            = 17,   // 1.8v supply voltage monitor
        C1_2VMonitor            = 18,   // 1.2v supply voltage monitor
        CameraVDDMonitor        = 19,   // Camera VDD voltage monitor
        CameraVAAMonitor        = 20,   // Camera VAA voltage monitor
        CameraVCCTOMonitor      = 21,   // Camera VCCTO voltage monitor
        C3_3VCurrentMonitorHigh = 22,   // 3.3v supply current monitor
        C1_2VDSPMonitor         = 23,   // 1.2v DSP voltage monitor
        Temperature             = 24,   // Temperature Sensor

        CameraStatusLow         = 32,   // Camera Alert Status bits low byte
        CameraStatusHigh        = 33,   // Camera Alert Status bits high byte
        DrawerTrainingStatus    = 34,   // Camera Drawer Training Status
        SyncTestFlags           = 35,   // Camera Sync Results
        OptionEnableFlags       = 36,   // Camera debug control enable flags

        DrawerOpenSpeed         = 48,   // Drawer Open Speed
        DrawerCloseSpeed        = 49,   // Drawer Close Speed
    }

    public static class Constants
    {
        public const int TOOLBOX_DRAWER_POSITIONS    = 14;
        public const int TOOLBOX_MAX_NUM_CAMERAS     = 6;
        public const string CAMERA_IP_ADDRESS        = "172.17.2.2";
    }

    [System.Flags]
    public enum SyncTestFailureFlags 
    {
        None              = 0,
        LowCabooseToMaster= 0x0001,
        LowCam1ToCam2     = 0x0002,
        LowCam2ToCam3     = 0x0004,
        LowCam3ToCam4     = 0x0008,
        LowCam4ToCam5     = 0x0010,
        LowCam5ToCam6     = 0x0020,
        HiCabooseToMaster = 0x0100,
        HiCam1ToCam2      = 0x0200,
        HiCam2ToCam3      = 0x0400,
        HiCam3ToCam4      = 0x0800,
        HiCam4ToCam5      = 0x1000,
        HiCam5ToCam6      = 0x2000,
    }

    [System.Flags]
    public enum SyncTestCamFlags 
    {
        CabooseToMaster   = 0x0001,
        Cam1ToCam2        = 0x0002,
        Cam2ToCam3        = 0x0004,
        Cam3ToCam4        = 0x0008,
        Cam4ToCam5        = 0x0010,
        Cam5ToCam6        = 0x0020,
    }

}
