namespace ToolControlSystem.Enums
{
    public static class OverlayFinishTypesExtensions
    {
        /// <summary>
        /// True when the overlay ended without the user finishing it: cancelled in any way, timed
        /// out or logged out.
        /// </summary>
        public static bool IsCancelled(this OverlayFinishTypes finishType)
        {
            switch (finishType)
            {
                case OverlayFinishTypes.Cancel:
                case OverlayFinishTypes.Canceled:
                case OverlayFinishTypes.Cancelled:
                case OverlayFinishTypes.Cancelled_ExitRequest:
                case OverlayFinishTypes.Cancelled_NoFurtherActionsRequired:
                case OverlayFinishTypes.ForceCancel:
                case OverlayFinishTypes.Timeout:
                case OverlayFinishTypes.TimedOut:
                case OverlayFinishTypes.InactivityTimeOut:
                case OverlayFinishTypes.Logout:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The user's answer: true for an accepting finish, false for No, null when the overlay was
        /// left without an answer.
        /// </summary>
        public static bool? ToTriStateResponse(this OverlayFinishTypes finishType)
        {
            switch (finishType)
            {
                case OverlayFinishTypes.Accept:
                case OverlayFinishTypes.Accepted:
                case OverlayFinishTypes.Confirmed:
                case OverlayFinishTypes.Successful:
                case OverlayFinishTypes.Normal:
                    return true;
                case OverlayFinishTypes.No:
                    return false;
                default:
                    return null;
            }
        }
    }
}
