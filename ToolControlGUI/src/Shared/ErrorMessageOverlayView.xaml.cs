using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for ErrorMessageOverlayView.xaml
    /// </summary>
    public partial class ErrorMessageOverlayView : UserControl
    {
        /// <summary>
        /// All behavior is in ErrorMessageOverlayVM.
        /// </summary>
        public ErrorMessageOverlayView() => this.InitializeComponent();
    }
}
