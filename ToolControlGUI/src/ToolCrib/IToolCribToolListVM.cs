/*
 * Tool crib list view model that joins status filters, the tool list and the grid header.
 */
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Filters;

namespace ToolControlGUI.ToolCrib
{
    public interface IToolCribToolListVM : IStatusFilterButtons, IToolListViewHiRes, IToolGridDevice
    {
        bool ShowCurrentUser { get; }

        SessionToolChangeVM SessionToolChange { get; }
    }
}
