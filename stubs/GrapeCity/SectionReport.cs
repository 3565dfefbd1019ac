// Stand-in for the report renderer's section report (GrapeCity.ActiveReports.SectionReport), not
// the renderer itself: Run raises DataInitialize and FetchData as the renderer would and writes
// the report's visible text (report and page headers, a group header when its key changes, one
// line per detail row) into Document as plain text lines. No layout, styles or pages.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DDCssLib;
using GrapeCity.ActiveReports.Document.Section;
using GrapeCity.ActiveReports.SectionReportModel;

namespace GrapeCity.ActiveReports
{
    public delegate void FetchEventHandler(object sender, FetchEventArgs eArgs);

    /// <summary>
    /// EOF starts true, so a report without a FetchData handler has no rows.
    /// </summary>
    public class FetchEventArgs : EventArgs
    {
        public bool EOF { get; set; } = true;
    }

    public class Field
    {
        public object Value { get; set; }
    }

    public class FieldCollection
    {
        private readonly Dictionary<string, Field> mFields = new Dictionary<string, Field>();

        /// <summary>
        /// Adding a name again (a report that is run twice) replaces the field.
        /// </summary>
        public void Add(string name)
        {
            mFields[name] = new Field();
        }

        public Field this[string name] => mFields[name];

        internal bool TryGet(string name, out Field field) => mFields.TryGetValue(name ?? string.Empty, out field);
    }

    public class Margins
    {
        public float Top { get; set; }
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }
    }

    public class PageSettings
    {
        public PageOrientation Orientation { get; set; }
        public Margins Margins { get; } = new Margins();
        public float PaperHeight { get; set; }
        public float PaperWidth { get; set; }
    }

    public class SectionReport : IDisposable, ISupportInitialize
    {
        public PageSettings PageSettings { get; } = new PageSettings();
        public float PrintWidth { get; set; }
        public List<Section> Sections { get; } = new List<Section>();
        public List<StyleSheetRule> StyleSheet { get; } = new List<StyleSheetRule>();
        public FieldCollection Fields { get; } = new FieldCollection();

        /// <summary>
        /// Empty until Run.
        /// </summary>
        public SectionDocument Document { get; private set; } = new SectionDocument();

        public event EventHandler DataInitialize;
        public event FetchEventHandler FetchData;

        public void Run()
        {
            var document = new SectionDocument();
            DataInitialize?.Invoke(this, EventArgs.Empty);
            foreach (var section in Sections.Where(s => s is ReportHeader || s is PageHeader))
            {
                document.AddLine(RenderSection(section));
            }

            var groupHeader = Sections.OfType<GroupHeader>().FirstOrDefault();
            object groupKey = null;
            while (true)
            {
                var eArgs = new FetchEventArgs();
                FetchData?.Invoke(this, eArgs);
                if (eArgs.EOF)
                {
                    break;
                }
                if (groupHeader != null && Fields.TryGet(groupHeader.DataField, out Field keyField)
                    && !Equals(keyField.Value, groupKey))
                {
                    groupKey = keyField.Value;
                    document.AddLine(RenderSection(groupHeader));
                }
                foreach (var detail in Sections.OfType<Detail>())
                {
                    document.AddLine(RenderSection(detail));
                }
            }
            Document = document;
        }

        /// <summary>
        /// The section's visible text boxes and labels, tab separated; a bound one shows its field.
        /// </summary>
        private string RenderSection(Section section)
        {
            var texts = new List<string>();
            foreach (var control in section.Controls.Where(c => c.Visible))
            {
                string text = null, dataField = null;
                if (control is TextBox textBox)
                {
                    text = textBox.Text;
                    dataField = textBox.DataField;
                }
                else if (control is Label label)
                {
                    text = label.Text;
                    dataField = label.DataField;
                }
                else
                {
                    continue;
                }
                texts.Add(Fields.TryGet(dataField, out Field field) ? field.Value?.ToString() : text);
            }
            return string.Join("\t", texts);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
