/*
 * Code-behind for the overlay that imports a new foam file; it only loads the layout declared in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.OpticalToolBox
{
    /// <summary>
    /// Interaction logic for ImportNewFoamFileOverlayView.xaml
    /// </summary>
    public partial class ImportNewFoamFileOverlayView : UserControl
    {
        public ImportNewFoamFileOverlayView()
        {
            InitializeComponent();
        }
    }
}
