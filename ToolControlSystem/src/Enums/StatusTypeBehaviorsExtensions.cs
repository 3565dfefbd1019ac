namespace ToolControlSystem.Enums
{
    public static class StatusTypeBehaviorsExtensions
    {
        /// <summary>
        /// Warning and Alert statuses flash the tool red, so they count as alerts.
        /// </summary>
        public static bool GetGenerateAlert(this StatusTypeBehaviors behavior)
        {
            return behavior == StatusTypeBehaviors.Warning || behavior == StatusTypeBehaviors.Alert;
        }

        /// <summary>
        /// A managed-out-of-box status takes the tool out of the normal status view.
        /// </summary>
        public static bool GetHideToolStatus(this StatusTypeBehaviors behavior)
        {
            return behavior == StatusTypeBehaviors.ManagedOutOfBox;
        }
    }
}
