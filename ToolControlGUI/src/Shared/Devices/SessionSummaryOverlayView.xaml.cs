/*
 * A mouse press anywhere on the control runs the bound SessionSummaryOverlayVM's CancelCommand,
 * and does nothing when the DataContext or the command is null.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared.Devices
{
    public partial class SessionSummaryOverlayView : UserControl
    {
        public SessionSummaryOverlayView( )
        {
            InitializeComponent( );
        }

        private void UserControl_MouseDown( object sender, MouseButtonEventArgs e )
        {
            ((SessionSummaryOverlayVM)((UserControl)sender)?.DataContext)?.CancelCommand?.Execute(null);
        }
    }
}
