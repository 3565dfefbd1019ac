using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions
{
    /// <summary>
    /// Interaction logic for SubscriptionsControl.xaml
    /// </summary>
    public partial class SubscriptionsControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; behaviour comes from the bound view model.
        /// </summary>
        public SubscriptionsControl()
        {
            InitializeComponent();
        }
    }
}
