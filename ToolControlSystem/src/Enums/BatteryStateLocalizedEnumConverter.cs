using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Gives BatteryState display names from the EnumStrings resources.
    /// </summary>
    internal class BatteryStateLocalizedEnumConverter : ResourceEnumConverter
    {
        public BatteryStateLocalizedEnumConverter() : base(typeof(BatteryState), EnumStrings.ResourceManager)
        {
        }
    }
}
