/*
 * Code-behind for the notifications control; it only loads the layout from its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public partial class NotificationsControlView : UserControl
    {
        public NotificationsControlView()
        {
            InitializeComponent();
        }
    }
}
