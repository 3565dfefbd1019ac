/*
 * Code-behind for the yes/no overlay: it swallows key presses aimed at the answer control and
 * counts any mouse press as activity.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    ///     Interaction logic for DialogOverlayView.xaml
    /// </summary>
    public partial class DialogOverlayView : UserControl
    {
        public DialogOverlayView()
        {
            InitializeComponent();
        }

        private void OnAnswerCommandPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the preview event handled stops the key from reaching the control it was
            // sent to.
            e.Handled = true;
        }

        private void OnUserControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The as-cast lets any overlay view model reset its inactivity timer, and other
            // DataContexts are ignored.
            var Vm = DataContext as AbstractOverlayVM;
            Vm?.ResetInactivityTimerCommand.Execute(null);
        }
    }
}
