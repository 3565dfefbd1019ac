/*
 * Supplies the base resource enum converter with the AdminSettings enum and the shared localized
 * enum string resources.
 */
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    public class AdminSettingsLocalizedEnumConverter:Common.ResourceEnumConverter
    {
        public AdminSettingsLocalizedEnumConverter() :base(typeof(AdminSettings), ToolControlSystem.LocalizedEnums.EnumStrings.ResourceManager)
        {
        }
    }

}
