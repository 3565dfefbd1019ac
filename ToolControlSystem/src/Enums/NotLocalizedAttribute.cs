using System;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Marks an enum member that has no localized text; the localizing converters show its own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NotLocalizedAttribute : Attribute
    {
    }
}
