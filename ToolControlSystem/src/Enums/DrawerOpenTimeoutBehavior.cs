namespace ToolControlSystem.Enums
{
    /// <summary>
    /// One of 3 possible behaviors when a drawer opens and remains open for an extended period of time (as configured in device.json).
    /// </summary>
    public enum DrawerOpenTimeoutBehavior
    {
        /// <summary>
        /// Take no action on drawer when it remains open past timeout.
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// Play warning tone after drawer remains open past timeout.
        /// </summary>
        AudioWarning,
        /// <summary>
        /// Close drawer after drawer remains open past timeout.
        /// </summary>
        AutoLock,
    }
}
