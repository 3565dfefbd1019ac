namespace ToolControlDevice.Hardware.LockBoard
{
    public enum LockBoardHealthCodes
    {
        Reserved           =  0,  // Reserved
        FirmwareVersion    =  1,  // Lock board firmware

        EthernetMonitor    = 17,  // Ethernet Switch monitor
        CmosVoltageMonitor = 18,  // CMOS Battery Voltage monitor
        Camera5VMonitor    = 19,  // 5V camera power bus voltage monitor
        Lock5VMonitor      = 20,  // 5V lock drive power bus voltage monitor
        LockCurrentMonitor = 21,  // Lock drive current monitor
        AccelerometerX     = 22,  // Transient Shock Accelerometer X value monitor
        AccelerometerY     = 23,  // Transient Shock Accelerometer Y value monitor
        Temperature        = 24,  // MicroControler internal temperature applied monitor
    }
}
