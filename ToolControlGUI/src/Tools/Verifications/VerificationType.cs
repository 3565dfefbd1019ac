/*
 * Verification contexts: issue, return, pre-verified return, or previously declined.
 */
namespace ToolControlGUI.Tools.Verifications
{
    public enum VerificationType
    {
        Preverify_Return,
        BeingIssued,
        BeingReturned,
        PreviouslyDeclined_Issue,
        PreviouslyDeclined_Return
    }
}
