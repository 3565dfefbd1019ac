namespace ToolControlSystem.Enums
{
    public static class BatteryStateExtensions
    {
        /// <summary>
        /// A disconnected or faulted battery cannot power the instrument; in every other state its
        /// charge can be used.
        /// </summary>
        public static bool CanDischarge(this BatteryState state)
        {
            return state != BatteryState.Disconnected && state != BatteryState.PowerFault;
        }
    }
}
