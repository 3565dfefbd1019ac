/*
 * Code-behind for VerificationMasterToolsAssignedView; its constructor only loads the component
 * tree defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.Verifications
{
    /// <summary>
    /// Interaction logic for VerificationMasterToolsAssignedView.xaml
    /// </summary>
    public partial class VerificationMasterToolsAssignedView : UserControl
    {
        public VerificationMasterToolsAssignedView()
        {
            InitializeComponent();
        }
    }
}
