/*
 * Code-behind for a XAML user control. Its only work is loading the markup through
 * InitializeComponent in the constructor.
 */
using System.Windows.Controls;


namespace ToolControlGUI.MasterTools.Verifications
{
    //-----------------------------------------------------
    //
    //    VerificationsMainEditorView Class
    //
    //-----------------------------------------------------

    public partial class VerificationsMainEditorView : UserControl
    {

        public VerificationsMainEditorView()
        {
            InitializeComponent();
        }

    }
}
