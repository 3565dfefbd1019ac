namespace ToolControlSystem.Enums
{
    public static class BatteryControlConfigExtensions
    {
        public static bool HasUPS(this BatteryControlConfig config)
        {
            return config == BatteryControlConfig.UPS_Only || config == BatteryControlConfig.ExternalBatteriesAndUPS;
        }

        public static bool HasExternalBatteries(this BatteryControlConfig config)
        {
            return config == BatteryControlConfig.ExternalBatteriesOnly || config == BatteryControlConfig.ExternalBatteriesAndUPS;
        }
    }
}
