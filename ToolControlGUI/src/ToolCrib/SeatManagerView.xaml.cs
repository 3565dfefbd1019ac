/*
 * Code-behind for the seat manager view that only loads its layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.ToolCrib
{
    public partial class SeatManagerView : UserControl
    {
        public SeatManagerView()
        {
            InitializeComponent();
        }
    }
}
