/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.Filters
{
    /// <summary>
    /// Interaction logic for StatusFilterButtonsView.xaml
    /// </summary>
    public partial class StatusFilterButtonsView : UserControl
    {
        public StatusFilterButtonsView()
        {
            InitializeComponent();
        }
    }
}
