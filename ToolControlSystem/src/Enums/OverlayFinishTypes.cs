namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How an overlay was finished, handed to the overlay's finish callback.
    /// </summary>
    public enum OverlayFinishTypes
    {
        None = 0,
        Accept,
        Accepted,
        Back,
        Cancel,
        Canceled,
        Cancelled,
        Cancelled_ExitRequest,
        Cancelled_NoFurtherActionsRequired,
        ClearSpinner,
        Confirmed,
        EndAppReturn,
        ForceCancel,
        InactivityTimeOut,
        Logout,
        No,
        Normal,
        Simple,
        Skip,
        Started,
        Successful,
        TimedOut,
        Timeout,
        UnknownManagerLocked,
    }
}
