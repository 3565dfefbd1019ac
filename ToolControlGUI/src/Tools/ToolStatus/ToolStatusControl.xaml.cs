/*
 * Code-behind for the standard and low-resolution tool status controls. Each constructor only
 * loads its XAML, and all behaviour comes from binding.
 */
using System.Windows.Controls;
using ToolControlSystem;

namespace ToolControlGUI.Tools.ToolStatus
{
    /// <summary>
    /// Interaction logic for ToolStatusControl.xaml
    /// </summary>
    public partial class ToolStatusControl : UserControl
    {
        public ToolStatusControl()
        {            
            InitializeComponent();
        }
    }

    public partial class ToolStatusControlLowRes : UserControl
    {
        public ToolStatusControlLowRes()
        {
            InitializeComponent();
        }
    }
}
