using ToolControlGUI.Tools.Filters;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// The device's inventory list as the shared screens see it (<see cref="IDisplayManagerInfo.ToolListManager"/>):
    /// the tool grid with its header and filters, and the status filter buttons with their counts.
    /// </summary>
    public interface IAbstractToolInventoryListVM : IToolListViewHiRes, IStatusFilterButtons
    {
    }
}
