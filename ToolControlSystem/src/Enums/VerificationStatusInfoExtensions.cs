namespace ToolControlSystem.Enums
{
    public static class VerificationStatusInfoExtensions
    {
        /// <summary>
        /// True while an issue or a return still waits to be verified.
        /// </summary>
        public static bool IsVerificationNeeded(this VerificationStatusInfo info)
        {
            return (info & VerificationStatusInfo.NeededMask) != 0;
        }

        public static bool IsIssueVerificationNeeded(this VerificationStatusInfo info)
        {
            return (info & VerificationStatusInfo.IssueNeeded) != 0;
        }

        public static bool IsReturnVerificationNeeded(this VerificationStatusInfo info)
        {
            return (info & VerificationStatusInfo.ReturnNeeded) != 0;
        }
    }
}
