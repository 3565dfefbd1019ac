/*
 * Code-behind for IssuedToolViewLowRes, which only loads its XAML-defined layout.
 */
namespace ToolControlGUI.Tools.IssuedTools
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for IssuedToolViewLowRes.xaml
    /// </summary>
    public partial class IssuedToolViewLowRes : UserControl
    {
        public IssuedToolViewLowRes()
        {
            InitializeComponent();
        }
    }
}
