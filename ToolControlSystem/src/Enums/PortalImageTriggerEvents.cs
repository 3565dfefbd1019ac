namespace ToolControlSystem.Enums
{
    /// <summary>
    /// What made a portal take a security image; logged by its int value. No event is named yet.
    /// </summary>
    public enum PortalImageTriggerEvents
    {
    }
}
