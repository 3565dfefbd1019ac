using ToolControlSystem.DisplayClasses;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Classes that deserve right-click hotlinks to the Forensics page should expose some sort of HotLinkMenuItemVM.
    /// In addition to implementing this interface, add the hotlink to the "HotLinks" collection in ViewMenu_VM when you implement it.
    /// </summary>
    public interface IHotLinkForensicsProvider
    {
        /// <summary>
        /// Implementers receive the current employee and a connection string and return the menu
        /// item shown on right-click.
        /// </summary>
        HotLinkMenuItemVM GetForensicsHotLink(int currentEmployeeId, string dbConnectionString);
    }
}
