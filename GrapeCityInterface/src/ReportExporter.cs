using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Export.Html.Section;
using GrapeCity.ActiveReports.Export.Xml.Section;
using GrapeCity.ActiveReports.Export.Word.Section;
using GrapeCity.ActiveReports.Export.Image.Tiff.Section;

namespace GrapeCityInterface
{
    /// <summary>
    /// Make it easier to export ActiveReports classes to different formats.
    /// </summary>
    public static class ReportExporter
    {
        /// <summary>
        /// Creates a Word RTF Document.
        /// </summary>
        public static void ExportToRtf(this StandardSectionReport report, string filePath)
        {
            // report.Document only holds pages after Run; the report constructor calls Run only
            // when runReport is true. The using block disposes the exporter even if Export throws.
            RtfExport rtf;
            using (rtf = new RtfExport())
            {
                rtf.Export(report.Document, filePath);
            }
        }
        /// <summary>
        /// Creates a Tiff Image.
        /// </summary>
        public static void ExportToTiff(this StandardSectionReport report, string filePath)
        {
            // Exports report.Document, so the report must already have been run. Otherwise the
            // image has no pages.
            TiffExport tiff;
            using (tiff = new TiffExport())
            {
                tiff.Export(report.Document, filePath);
            }
        }
        /// <summary>
        /// Creates a Text file.
        /// </summary>
        public static void ExportToTxt(this StandardSectionReport report, string filePath)
        {
            // Same precondition as the other exports: run the report before exporting its
            // Document.
            TextExport txtExport;
            using (txtExport = new TextExport())
            {
                txtExport.Export(report.Document, filePath);
            }
        }
        /// <summary>
        /// Create an  Html document.
        /// </summary>
        public static void ExportToHtml(this StandardSectionReport report, string filePath)
        {
            // The using block releases the exporter whether or not the export succeeds.
            HtmlExport htmlExport;
            using (htmlExport = new HtmlExport())
            {
                htmlExport.Export(report.Document, filePath);
            }
        }
    }
}
