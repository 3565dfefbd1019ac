/*
 * Code-behind for the audit types main editor view. Its constructor only loads the XAML-defined
 * layout, and no other logic is defined here.
 */
using System.Windows;
using System.Windows.Controls;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.DisplayClasses;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Interaction logic for AuditTypesMainEditorView.xaml
    /// </summary>
	public partial class AuditTypesMainEditorView : UserControl
	{
        public AuditTypesMainEditorView()
		{
            this.InitializeComponent();
        }
    }
}
