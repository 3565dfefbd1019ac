/*
 * Code-behind for a user control that only loads its XAML layout and holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolLocateViewHiRes.xaml
    /// </summary>
    public partial class ToolLocateViewHiRes : UserControl
    {
        public ToolLocateViewHiRes()
        {
            InitializeComponent();
        }
    }
}
