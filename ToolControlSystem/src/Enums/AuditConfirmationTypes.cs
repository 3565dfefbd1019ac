using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How a tool is confirmed during an audit; None means no confirmation is asked.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum AuditConfirmationTypes
    {
        None = 0,
        BarcodeScan,
    }
}
