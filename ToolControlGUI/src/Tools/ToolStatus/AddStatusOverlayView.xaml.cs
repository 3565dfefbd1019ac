/*
 * Code-behind for the add-status overlay view; its constructor only loads the components defined
 * in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolStatus
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class AddStatusOverlayView : UserControl
    {
        public AddStatusOverlayView()
        {
            InitializeComponent();
        }
    }
}
