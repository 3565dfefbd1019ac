/*
 * Variant of ToolSearchVM whose instance status edit opens the quick status session editor of the
 * selected tool. The edit is enabled only while an employee is logged in.
 */
using System.Collections.Generic;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools;

public class ToolSearchDelayedCommitVM : ToolSearchVM
{
    public ToolSearchDelayedCommitVM(ICollection<ToolDisplay> tools, IDisplayManagerInfo info, FilterInventoryPreActivateModes mode, int? initialEmployeeId, WcfEmployee? sessionEmployee)
        : base(tools, info, mode, initialEmployeeId, sessionEmployee)
    {
    }

    protected override void EditInstanceStatusCommandExecute(object? selectedItem)
    {
        // A selection that is not a ToolDisplay, including null, is ignored.
        if (selectedItem is not ToolDisplay tool)
            return;
        tool.LaunchQuickStatusSessionEditor(Info);
    }

    protected override bool EditInstanceStatusCommandCanExecute => Info.IsEmployeeLoggedIn;
}
