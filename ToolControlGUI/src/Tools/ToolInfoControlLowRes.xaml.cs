/*
 * Code-behind for a user control that only loads its XAML layout and holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolInfoControlLowRes.xaml
    /// </summary>
    public partial class ToolInfoControlLowRes : UserControl
    {
        public ToolInfoControlLowRes()
        {
            InitializeComponent();
        }
    }
}
