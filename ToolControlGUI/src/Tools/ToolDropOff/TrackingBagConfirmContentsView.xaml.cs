/*
 * WPF user control code-behind; its constructor only loads the layout declared in its XAML.
 */
namespace ToolControlGUI.Tools.ToolDropOff
{
    using System.Windows.Controls;

    public partial class TrackingBagConfirmContentsView : UserControl
    {
        public TrackingBagConfirmContentsView()
        {
            this.InitializeComponent();
        }
    }
}
