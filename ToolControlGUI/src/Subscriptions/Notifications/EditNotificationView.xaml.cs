/*
 * Code-behind for the edit-notification control; it only loads the XAML-defined UI through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.Notifications
{
    /// <summary>
    /// Interaction logic for EditNotificationView.xaml
    /// </summary>
    public partial class EditNotificationView : UserControl
    {
        public EditNotificationView()
        {
            this.InitializeComponent();
        }
    }
}
