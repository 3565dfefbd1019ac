namespace ToolControlSystem.Enums
{
    public static class DrawerOpenTimeoutBehaviorExtensions
    {
        /// <summary>
        /// The behaviour a device configuration stands for: no timeout disables it, otherwise the
        /// lock flag decides between closing the drawer and the audio warning.
        /// </summary>
        public static DrawerOpenTimeoutBehavior GetMode(int drawerOpenTimeoutSeconds, bool lockAtDrawerOpenTimeout)
        {
            if (drawerOpenTimeoutSeconds <= 0)
            {
                return DrawerOpenTimeoutBehavior.Disabled;
            }
            return lockAtDrawerOpenTimeout ? DrawerOpenTimeoutBehavior.AutoLock : DrawerOpenTimeoutBehavior.AudioWarning;
        }
    }
}
