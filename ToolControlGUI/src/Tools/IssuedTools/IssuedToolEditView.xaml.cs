/*
 * Code-behind for IssuedToolEditView, which only loads its XAML-defined layout.
 */
namespace ToolControlGUI.Tools.IssuedTools
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for IssuedToolEditView.xaml
    /// </summary>
    public partial class IssuedToolEditView : UserControl
    {
        public IssuedToolEditView()
        {
            this.InitializeComponent();
        }
    }
}
