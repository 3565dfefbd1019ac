/*
 * Code-behind that only loads the XAML for the tracking bag editor.
 */
using System.Windows.Controls;

namespace ToolControlGUI.TrackingBags
{
    public partial class TrackingBagsEditorView : UserControl
    {
        public TrackingBagsEditorView()
        {
            InitializeComponent();
        }
    }
}
