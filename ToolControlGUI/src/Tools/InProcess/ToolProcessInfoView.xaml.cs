/*
 * Code-behind for ToolProcessInfoView, which only loads its XAML-defined layout.
 */
namespace ToolControlGUI.Tools.InProcess
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ToolProcessInfoView.xaml
    /// </summary>
    public partial class ToolProcessInfoView : UserControl
    {
        public ToolProcessInfoView()
        {
            this.InitializeComponent();
        }
    }
}
