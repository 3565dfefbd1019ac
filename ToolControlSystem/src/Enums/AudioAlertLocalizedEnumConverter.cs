using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Gives AudioAlertLevel display names from the EnumStrings resources.
    /// </summary>
    internal class AudioAlertLocalizedEnumConverter : ResourceEnumConverter
    {
        public AudioAlertLocalizedEnumConverter() : base(typeof(AudioAlertLevel), EnumStrings.ResourceManager)
        {
        }
    }
}
