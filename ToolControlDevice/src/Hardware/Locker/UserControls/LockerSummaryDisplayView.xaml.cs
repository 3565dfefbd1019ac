/*
 * Code-behind for the locker summary display that turns any mouse press inside the control into a
 * timer reset on its LockerSummaryDisplayVM.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// Interaction logic for LockerSummaryDisplayView.xaml
    /// </summary>
    public partial class LockerSummaryDisplayView : UserControl
    {
        /// <summary>
        /// Taken from DataContext on the first mouse press and kept from then on.
        /// </summary>
        private LockerSummaryDisplayVM mVM;
        public LockerSummaryDisplayView()
        {
            InitializeComponent();
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // notify the parent locker of user activity
            if(mVM == null) mVM = this.DataContext as LockerSummaryDisplayVM;
            // If DataContext is not a LockerSummaryDisplayVM, the cast yields null and the press
            // is ignored.
            if (mVM != null) mVM.ResetTimer();
        }
    }
}
