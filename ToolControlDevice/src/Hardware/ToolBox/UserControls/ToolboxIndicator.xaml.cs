/*
 * Code-behind for the toolbox indicator user control; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;


namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for ToolboxIndicator.xaml
    /// </summary>
    public partial class ToolboxIndicator : UserControl
    {
        public ToolboxIndicator()
        {
            InitializeComponent();
        }

    }
}
