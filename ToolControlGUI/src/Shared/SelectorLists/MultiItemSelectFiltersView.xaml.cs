/*
 * Code-behind for the filtered item picker view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared.SelectorLists
{
    public partial class MultiItemSelectFiltersView : UserControl
    {
        public MultiItemSelectFiltersView()
        {
            InitializeComponent();
        }
    }
}
