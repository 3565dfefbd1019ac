using System.Windows;
using System.Windows.Controls;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.DisplayClasses;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared.TreeView;
using ToolControlGUI.Administration.IntrusionTimes;
using ToolControlGUI.Locations.LocationsTree;
using ToolControlGUI.Locations.Maintenance;
using ToolControlGUI.Locations.LocationDetails;
using ToolControlGUI.Locations.Admins;
using ToolControlGUI.Ui_Design.Text;
using ToolControlGUI.Locations.PrintTypes;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Interaction logic for AuditTypesMainEditorView.xaml
    /// </summary>
	public partial class AuditTypesMainEditorView : UserControl
	{
        /// <summary>
        /// Code-behind only. The editor layout and bindings live in the XAML.
        /// </summary>
        public AuditTypesMainEditorView()
		{
            this.InitializeComponent();
        }
    }
}
