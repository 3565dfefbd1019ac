/*
 * Code-behind for a XAML user control. Its only work is loading the markup through
 * InitializeComponent in the constructor.
 */
using System.Windows.Controls;


namespace ToolControlGUI.MasterTools.ParentChild
{
    //-------------------------------------------
    //
    //    KitTemplateToolOverlayView Class
    //
    //-------------------------------------------

    public partial class KitTemplateToolOverlayView : UserControl
    {
        
        public KitTemplateToolOverlayView()
        {
            InitializeComponent();
        }
    }
}
