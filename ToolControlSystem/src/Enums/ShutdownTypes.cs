namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Why and how the device program shuts down.
    /// </summary>
    public enum ShutdownTypes
    {
        Deactivate = 1,
        Deactivated = Deactivate,
        EmergencyBattery,
        Exit,
        ForcedShutdown,
        Full,
        Log,
        LowBattery,
        Power_Off,
        Reboot,
        Restart = Reboot,
        RepairSoftware,
        Revert,
        SoftwareUpdate,
        SystemSilent,
        ToolControl,
        Unregister,
        Update,
        UpdateAndRestart,
    }
}
