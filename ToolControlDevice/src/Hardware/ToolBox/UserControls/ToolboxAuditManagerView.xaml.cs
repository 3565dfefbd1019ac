/*
 * Code-behind for a XAML view whose constructor only calls InitializeComponent to build its
 * markup-defined content.
 */
namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public partial class ToolboxAuditManagerView
    {
        public ToolboxAuditManagerView()
        {
            InitializeComponent();
        }
    }
}
