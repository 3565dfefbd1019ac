/*
 * Code-behind for the location audit types editor view; its constructor only loads the XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Interaction logic for LocationAuditTypesEditorView.xaml
    /// </summary>
    public partial class LocationAuditTypesEditorView : UserControl
    {
        public LocationAuditTypesEditorView()
        {
            InitializeComponent();
        }
    }
}
