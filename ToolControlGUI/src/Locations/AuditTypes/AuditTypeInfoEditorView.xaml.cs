/*
 * Code-behind for the audit type info editor view. Its constructor only loads the XAML-defined
 * layout, and no other logic is defined here.
 */
using System.Windows;
using System.Windows.Controls;

using ToolControlGUI.Shared;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.Tools.StatusTypes;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Interaction logic for AuditTypeInfoEditorView.xaml
    /// </summary>
    public partial class AuditTypeInfoEditorView : UserControl
    {
        public AuditTypeInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
