/*
 * Exposes a filterable tool list as an ICollectionView with an edit command, a filter dropdown
 * with its selected index and text, and left and right filter buttons.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace ToolControlGUI.Tools
{
    public interface IToolListViewHiRes : IToolGridDevice
    {
        ICollectionView ToolsView { get; }

        ICommand EditInstanceCommand { get; }

        List<string> FilterDropDownChoices { get; }

        int SelectedFilterChoiceIndex { get; }

        bool ShowFilterDropDown { get; }

        string FilterText { get; }

        bool SupportsFilters { get; }

        bool LeftFilterIsActive { get; }

        string LeftFilterToolTip { get; }

        string LeftFilterLabel { get; }

        /// <summary>
        /// Only the right filter has a visibility flag, and the left one has none.
        /// </summary>
        bool RightFilterIsVisible { get; }

        bool RightFilterIsActive { get; }

        string RightFilterToolTip { get; }

        string RightFilterLabel { get; }
    }
}
