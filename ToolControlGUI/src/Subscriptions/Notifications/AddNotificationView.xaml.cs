/*
 * Code-behind for the add-notification control; it only loads the XAML-defined UI through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.Notifications
{
    /// <summary>
    /// Interaction logic for AddNotificationView.xaml
    /// </summary>
    public partial class AddNotificationView : UserControl
    {
        public AddNotificationView()
        {
            this.InitializeComponent();
        }
    }
}
