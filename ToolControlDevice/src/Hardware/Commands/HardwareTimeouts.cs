namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// How long a command waits for the board's reply before the retryer sends it again or gives
    /// up, in milliseconds: SHORT is the commands' default, MEDIUM that of a mode change, LONG that
    /// of a flash erase (as the camera bootloader waits for one) or an image.
    /// </summary>
    public static class HardwareTimeouts
    {
        public const int SHORT = 2000;
        public const int MEDIUM = 6000;
        public const int LONG = 12000;
    }
}
