/*
 * Passes the Languages type and the EnumStrings resource manager to ResourceEnumConverter and adds
 * no behaviour of its own.
 */
using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class LanguagesLocalizedEnumConverter : ResourceEnumConverter
    {
        public LanguagesLocalizedEnumConverter()
            : base(typeof(Languages), EnumStrings.ResourceManager)
        {
        }
    }
}
