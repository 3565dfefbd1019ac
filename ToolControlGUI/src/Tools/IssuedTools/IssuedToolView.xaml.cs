namespace ToolControlGUI.Tools.IssuedTools
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for IssuedToolView.xaml
    /// </summary>
    public partial class IssuedToolView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the view's state and behaviour come from its bound data
        /// context.
        /// </summary>
        public IssuedToolView()
        {
            InitializeComponent();
        }
    }
}
