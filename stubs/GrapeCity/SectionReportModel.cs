// Stand-in for the report renderer's section report model (GrapeCity.ActiveReports.SectionReportModel):
// sections and controls that only hold what the report's designer code sets; the stand-in
// SectionReport.Run reads Visible, Text and DataField of text boxes and labels.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using GrapeCity.ActiveReports.Drawing;

namespace GrapeCity.ActiveReports.SectionReportModel
{
    public enum SummaryFunc
    {
        Count
    }

    public enum SummaryRunning
    {
        Group
    }

    public enum SummaryType
    {
        GroupTotal
    }

    public abstract class Section
    {
        public string Name { get; set; }
        public float Height { get; set; }
        public Color BackColor { get; set; }
        public bool CanShrink { get; set; }
        public List<ARControl> Controls { get; } = new List<ARControl>();
    }

    public class ReportHeader : Section
    {
    }

    public class ReportFooter : Section
    {
    }

    public class PageHeader : Section
    {
    }

    public class PageFooter : Section
    {
    }

    public class GroupHeader : Section
    {
        public string DataField { get; set; }
    }

    public class GroupFooter : Section
    {
    }

    public class Detail : Section
    {
    }

    public abstract class ARControl
    {
        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class TextBox : ARControl, ISupportInitialize
    {
        public string Text { get; set; }
        public string DataField { get; set; }
        public string DistinctField { get; set; }
        public string HyperLink { get; set; }
        public string Style { get; set; }
        public Font Font { get; set; }
        public bool MultiLine { get; set; }
        public WrapMode WrapMode { get; set; }
        public bool CanGrow { get; set; }
        public bool CanShrink { get; set; }
        public string SummaryGroup { get; set; }
        public SummaryFunc SummaryFunc { get; set; }
        public SummaryRunning SummaryRunning { get; set; }
        public SummaryType SummaryType { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class Label : ARControl, ISupportInitialize
    {
        public string Text { get; set; }
        public string DataField { get; set; }
        public string HyperLink { get; set; }
        public string Style { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class Line : ARControl
    {
        public float LineWeight { get; set; }
        public float X1 { get; set; }
        public float X2 { get; set; }
        public float Y1 { get; set; }
        public float Y2 { get; set; }
    }
}

namespace GrapeCity.ActiveReports.Drawing
{
    public enum WrapMode
    {
        WordWrap
    }
}
