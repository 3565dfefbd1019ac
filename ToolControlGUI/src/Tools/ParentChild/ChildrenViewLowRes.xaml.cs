/*
 * Code-behind that only loads the control's XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ParentChild
{
    public partial class ChildrenViewLowRes : UserControl
    {
        public ChildrenViewLowRes()
        {
            InitializeComponent();
        }
    }
}
