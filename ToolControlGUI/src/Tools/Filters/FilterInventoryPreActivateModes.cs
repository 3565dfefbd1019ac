/*
 * Choices for which inventory filter to apply before activation, including none.
 */
namespace ToolControlGUI.Tools.Filters
{
    public enum FilterInventoryPreActivateModes
    {
        NoFilter, Alerts, IssuedTools, IssuedConsumables, ManagedOutOfBox, NeedsVerifyOrConfirm, ShowAllToolStatuses, ShowDeviceStatus
    }
}
