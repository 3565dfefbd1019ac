/*
 * Code-behind that only loads the control's XAML-defined content when the control is constructed.
 */
using System.Windows.Controls;
using System.Windows;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolListViewHiRes.xaml
    /// </summary>
    public partial class ToolListViewHiRes : UserControl
    {
        public ToolListViewHiRes()
        {
            InitializeComponent();
        }
    }
}
