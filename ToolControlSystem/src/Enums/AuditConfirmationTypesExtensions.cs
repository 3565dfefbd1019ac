namespace ToolControlSystem.Enums
{
    public static class AuditConfirmationTypesExtensions
    {
        /// <summary>
        /// A tool can be assumed confirmed only where the audit has a way to confirm it; with None
        /// there is nothing to assume.
        /// </summary>
        public static bool SupportsAssumeConfirm(this AuditConfirmationTypes confirmationType)
        {
            return confirmationType != AuditConfirmationTypes.None;
        }
    }
}
