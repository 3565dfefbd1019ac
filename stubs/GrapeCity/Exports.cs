// Stand-ins for the report renderer's exports (GrapeCity.ActiveReports.Export.*): none encodes its
// format; each writes the rendered document's plain text lines to the file the caller names.
using System;
using GrapeCity.ActiveReports.Document.Section;

namespace GrapeCity.ActiveReports.Export.Word.Section
{
    public class RtfExport : IDisposable
    {
        public void Export(SectionDocument document, string filePath) => document.WriteTo(filePath);

        public void Dispose()
        {
        }
    }
}

namespace GrapeCity.ActiveReports.Export.Pdf.Section
{
    public class PdfExport : IDisposable
    {
        public void Export(SectionDocument document, string filePath) => document.WriteTo(filePath);

        public void Dispose()
        {
        }
    }
}

namespace GrapeCity.ActiveReports.Export.Html.Section
{
    public class HtmlExport : IDisposable
    {
        public void Export(SectionDocument document, string filePath) => document.WriteTo(filePath);

        public void Dispose()
        {
        }
    }
}

namespace GrapeCity.ActiveReports.Export.Image.Tiff.Section
{
    public class TiffExport : IDisposable
    {
        public void Export(SectionDocument document, string filePath) => document.WriteTo(filePath);

        public void Dispose()
        {
        }
    }
}

namespace GrapeCity.ActiveReports.Export.Xml.Section
{
    public class TextExport : IDisposable
    {
        public void Export(SectionDocument document, string filePath) => document.WriteTo(filePath);

        public void Dispose()
        {
        }
    }
}
