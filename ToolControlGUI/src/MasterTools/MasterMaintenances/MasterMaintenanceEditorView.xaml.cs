using System.Windows.Controls;


namespace ToolControlGUI.MasterTools.MasterMaintenances
{
    /// <summary>
    /// The View component (code-behind) of this widget.
    /// </summary>
    public partial class MasterMaintenanceEditorView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; all behavior lives in the view model.
        /// </summary>
        public MasterMaintenanceEditorView()
        {
            InitializeComponent();
        }
    }
}
