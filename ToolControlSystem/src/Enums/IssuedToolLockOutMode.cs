using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How strictly overdue tools block an employee; Off is 0, the default.
    /// </summary>
    [TypeConverter(typeof(IssuedToolLockOutModeLocalizedEnumConverter))]
    public enum IssuedToolLockOutMode
    {
        Off,        // Not using strict overdue enforcement
        Normal,     // Lock out employees with overdue tools unless that employee has an override
        High,       // Lock out employees with overdue tools even if a supervisor is present
    }
}
