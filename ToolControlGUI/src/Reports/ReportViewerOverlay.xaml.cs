/*
 * Code-behind for the report viewer overlay. On load, it loads its ReportViewerOverlayVM's Report
 * into the ActiveReports viewer.
 */
using System.Windows;
using System.Windows.Controls;
using Common;
using GrapeCity.ActiveReports.Viewer.Wpf;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Reports
{
    public partial class ReportViewerOverlay : UserControl
    {
        public ReportViewerOverlay()
        {
            InitializeComponent();



        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The cast requires the DataContext to be a ReportViewerOverlayVM by the time Loaded
            // fires. Anything else throws InvalidCastException.
            ReportViewerOverlayVM vm = (ReportViewerOverlayVM)DataContext;
            ReportViewer.LoadDocument(vm.Report);
        }

    }
}
