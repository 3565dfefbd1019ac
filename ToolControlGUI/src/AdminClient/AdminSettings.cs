/*
 * Names the admin settings pages; the attribute's converter supplies their display text.
 */
using System.ComponentModel;

namespace ToolControlGUI.AdminClient
{
    [TypeConverter(typeof(AdminSettingsLocalizedEnumConverter))]
    public enum AdminSettings
    {
        ServiceConfiguration,
        SmtpMailServerConfiguration,
        MaintenanceTypes
    }
}
