/*
 * Code-behind that only loads the XAML for the admin tracking bag editor.
 */
using System.Windows.Controls;

namespace ToolControlGUI.TrackingBags
{
    public partial class AdminTrackingBagsEditorView : UserControl
    {
        public AdminTrackingBagsEditorView()
        {
            InitializeComponent();
        }
    }
}
