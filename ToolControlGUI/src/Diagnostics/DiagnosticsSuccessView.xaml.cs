/*
 * Code-behind for the diagnostics success view. It swallows previewed key presses and handles
 * hyperlinks by opening their target with the system or by showing a file in Explorer. Each
 * handler logs the user input, marks the event handled and logs any failure instead of letting it
 * escape.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ToolControlGUI.Diagnostics
{
    /// <summary>
    /// Interaction logic for DiagnosticsSuccessView.xaml
    /// </summary>
    public partial class DiagnosticsSuccessView : UserControl
    {
        public DiagnosticsSuccessView()
        {
            InitializeComponent();
        }
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the preview handled stops the key from reaching any control in the view.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Common.Log.Write("User Input");
            e.Handled = true;
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
        }

        private void Hyperlink_Click_ExplorerSelect(object sender, RoutedEventArgs e)
        {
            Common.Log.Write("User Input");
            e.Handled = true;
            try
            {
                // Build the command line (Note that the path must be enclosed with quotes)
                var link = sender as Hyperlink;
                // For a LocalPath of C:\Logs\a.txt the arguments become /select,"C:\Logs\a.txt",
                // which opens Explorer with that file highlighted; the quotes keep paths with
                // spaces in one argument.
                Process.Start("explorer.exe", "/select,\"" + link.NavigateUri.LocalPath + "\"");
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
        }
        private void Hyperlink_Right_Click(object sender, RoutedEventArgs e)
        {
            Common.Log.Write("User Input");
            e.Handled = true;
            try
            {
                // Opens the same target as a normal navigation; a sender that is not a Hyperlink
                // makes the cast throw, and that exception is logged.
                Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.AbsoluteUri));
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
        }
    }
}
