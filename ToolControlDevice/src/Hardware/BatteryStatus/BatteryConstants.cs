namespace ToolControlDevice.Hardware.BatteryStatus
{
    public static class BatteryConstants
    {
        /// <summary>
        /// These values are percentages of UPS charge.
        /// </summary>
        public enum UPSBatteryLevels
        {
            Shutdown = 40,
            CriticalShutdown = 25,
        }
        /// <summary>
        /// These thresholds are compared against raw ChargeLevel values, not against percentages.
        /// </summary>
        public enum ExternalBatteryLevels
        {
            // External Battery Warning Thresholds - This does not need to be 100% exact as these values can
            // and will be tweaked when more data is available
            Warning = 2100, // 80% charged
            CriticalWarning = 1500, // 30% charged
            // External Battery Shutdown Thresholds - This is exact and should not be changed unless the hardware
            // has changed - Contact HW before updating this value.
            Shutdown = 1200, // 15% charged
            CriticalShutdown = 800, // extrapolated
        }

        public const int NUMBER_OF_EXTERNAL_BATTERY_SLOTS = 6;
        public const int NUMBER_OF_UPS_SLOTS = 1;
        public const int NUMBER_CHARGER_CIRCUITS = 3;
        public const int SOUND_NAG_DURATION_MINIMUM = 30;
        /// <summary>
        /// The result is a duration in seconds. It rises in steps with charge, for example 55%
        /// gives 60 and 85% gives 180.
        /// </summary>
        public static int UPSOnlySoundNagDuration(int chargePercentage)
        {
            int duration = SOUND_NAG_DURATION_MINIMUM;

            if (chargePercentage < 50)
                duration = SOUND_NAG_DURATION_MINIMUM;
            else if (chargePercentage < 60)
                duration = 60; // 1 minute
            else if (chargePercentage < 70)
                duration = 120; // 2 minutes
            else
                duration = 180; // 3 minutes
            return duration;
        }
        public static int ExternalBatteriesSoundNagDuration(int maxCharge)
        {
            // Below CriticalWarning (1500) the duration is 120 seconds, otherwise 60.
            return maxCharge < (int)ExternalBatteryLevels.CriticalWarning ? 120 : 60; // 2 mins : 1 min
        }

    }
}
