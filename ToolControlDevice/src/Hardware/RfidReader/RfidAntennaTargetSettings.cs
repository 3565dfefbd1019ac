namespace ToolControlDevice.Hardware.RfidReader
{
    public enum RfidAntennaTargetSettings
    {
        AutoTargetAll = 0,
        Antenna1      = 1,
        Antenna2      = 2,
    }
}
