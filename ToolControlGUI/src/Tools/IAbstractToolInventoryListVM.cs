namespace ToolControlGUI.Tools
{
    /// <summary>
    /// The device's inventory list as the shared screens see it (<see cref="IDisplayManagerInfo.ToolListManager"/>);
    /// they read the header of its tool grid.
    /// </summary>
    public interface IAbstractToolInventoryListVM : IToolGridDevice
    {
    }
}
