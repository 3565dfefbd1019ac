/*
 * Code-behind for the message overlay view that loads its XAML and marks every previewed key press
 * as handled, swallowing keyboard input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for MessageOverlayView.xaml
    /// </summary>
    public partial class MessageOverlayView : UserControl
    {
        public MessageOverlayView()
        {
            InitializeComponent();
        }

        private void OnPreviewKeyDown(object sender
          , KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
