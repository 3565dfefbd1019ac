/*
 * Code-behind for the item picker view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Shared.SelectorLists
{
    public partial class MultiItemSelectView : UserControl
    {
        public MultiItemSelectView()
        {
            InitializeComponent();
        }
    }
}
