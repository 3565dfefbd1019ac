using System.ComponentModel;
using GrapeCityInterface;
using ToolControlSystem.Enums;

namespace ToolControlReports
{
    /// <summary>
    /// One column of a report run: its kind, width and whether it is hidden. The data grid and
    /// the printed report both take it; its localized name is the column's text in both.
    /// </summary>
    public class ReportHeader : IReportHeaderInfo
    {
        public ReportHeader(ReportHeadersEnum name, float width)
        {
            Name = name;
            Width = width;
        }

        public ReportHeadersEnum Name { get; }

        public float Width { get; set; }

        public string StaticName => Name.ToString();

        /// <summary>
        /// The column stays in the data but is not shown.
        /// </summary>
        public bool NotForDisplay { get; set; }

        /// <summary>
        /// The printed report's name for NotForDisplay.
        /// </summary>
        public bool ReportHideColumn
        {
            get => NotForDisplay;
            set => NotForDisplay = value;
        }

        public string GetLocalizedName()
        {
            return TypeDescriptor.GetConverter(typeof(ReportHeadersEnum)).ConvertToString(Name);
        }
    }
}
