using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCityInterface
{
    /// <summary>
    /// Report input. Headers needs at least one entry, and the report may append a row to Data.
    /// </summary>
    public class SectionReportData
    {
        // This is a generic collection of column headers we pass in from the various reports.
        public IReadOnlyList<IReportHeaderInfo> Headers;

        // Data rows

        public List<string[]> Data;

        // Report Caption

        public string ReportTitle;

        // Report Filters

        public string FilteredByFormatted;
        public string FilteredBy;
        

        // Run Time

        public string RunTimeFormatted;
        public string RunTime;

        // Culture

        public CultureInfo Culture;

        // Local time zone

        public TimeZoneInfo TimeZone;

        // Image Path information
        public string ImagePath;

        //Grouping count
        public int GroupingCount;
        /// <summary>
        /// Shown in the group footer beside the item count; used only when GroupingCount is above
        /// zero.
        /// </summary>
        public string GroupingTotalLabel;
    }
}
