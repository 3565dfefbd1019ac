namespace ToolControlSystem.Enums
{
    public static class AuditToolTypesExtensions
    {
        /// <summary>
        /// Only these audits can be limited: Item by status types, Tool by maintenance types.
        /// </summary>
        public static bool SupportsFiltering(this AuditToolTypes toolType)
        {
            return toolType == AuditToolTypes.Item || toolType == AuditToolTypes.Tool;
        }
    }
}
