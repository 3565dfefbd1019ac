/*
 * Common contract for admin tabs, used to check unsaved changes and filter state, to save or
 * discard edits, clear filters, follow a hot link and dispose the tab.
 */
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.AdminClient
{
    public interface IAdminTabItem
    {
        bool IsChanged { get; }
        bool IsFiltered { get; }
        bool IsSelected { get; set; }

        void ExecuteHotLink(HotLinkNavigationInfo hotLink);
        void ClearFilters();
        void Dispose();
        bool SaveChanges();
        void ClearChanges();
    }
}
