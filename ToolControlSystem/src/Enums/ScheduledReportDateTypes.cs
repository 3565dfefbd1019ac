using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// When a scheduled report runs.
    /// </summary>
    [TypeConverter(typeof(ScheduledReportDateTypesLocalizedEnumConverter))]
    public enum ScheduledReportDateTypes
    {
        EveryDay,
        EveryMonth,
        EndOfMonth,
    }
}
