// Stand-in for the report renderer's WPF viewer (GrapeCity.ActiveReports.Viewer.Wpf.Viewer): it
// runs the report it is given and shows the stand-in document's plain text.
using System.Windows.Controls;

namespace GrapeCity.ActiveReports.Viewer.Wpf
{
    public class Viewer : ContentControl
    {
        public void LoadDocument(SectionReport report)
        {
            report.Run();
            Content = new TextBlock { Text = report.Document.ToString() };
        }
    }
}
