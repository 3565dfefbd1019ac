/*
 * Supplies status filter button data: current and alternate tool list statistics with layout
 * hints, the managed-out tool count, employee login state, and toggle and inventory commands.
 */
using ToolControlSystem.DisplayClasses;
using System.Windows.Input;

namespace ToolControlGUI.Tools.Filters
{
    public interface IStatusFilterButtons
    {
        ToolListStats CurrentSelectedStats { get; }
        int CurrentSelectedStatsHeight { get; }

        ToolListStats AltSelectedStats { get; }
        bool AltSelectedStatsCollapsed { get; }

        ICommand ToggleCurrentUserAllUsersCommand { get; }

        int NumManagedOutTools { get; }

        bool IsEmployeeLoggedIn { get; }

        ICommand ShowInventoryCommand { get; }
    }
}
