using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolControlReports.Nodes;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// The texts that head a report or an export: what it is filtered by, when it was run and the
    /// file name it is offered under.
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// "Filtered by: Location = Crib 1; Employee = A, B" for the location and the filters.
        /// </summary>
        public static string FilteredByFormattedGetter(WcfLocation currentLocation, IEnumerable<string> filters)
        {
            return FilteredByFormattedGetter(currentLocation, null, filters, false);
        }

        /// <summary>
        /// The location, then the selected filters of the report's tree, then the other filters
        /// (e.g. those of the data grid's columns); multiLine puts each on its own line.
        /// </summary>
        public static string FilteredByFormattedGetter(WcfLocation currentLocation, ReportTreeNode rootNode, IEnumerable<string> filters, bool multiLine)
        {
            var all = new List<string>();
            if (currentLocation != null)
            {
                all.Add($"{GUIStrings.Location} = {currentLocation.Name}");
            }
            all.AddRange(rootNode?.GetFilteredByStrings() ?? Enumerable.Empty<string>());
            all.AddRange(filters ?? Enumerable.Empty<string>());
            return FilteredByFormatted(all, multiLine);
        }

        /// <summary>
        /// Null when there is no filter.
        /// </summary>
        internal static string FilteredByFormatted(IEnumerable<string> filters, bool multiLine)
        {
            List<string> list = filters.ToList();
            if (list.Count == 0)
            {
                return null;
            }

            return GUIStrings.FilteredBy + ": " + string.Join(multiLine ? Environment.NewLine : "; ", list);
        }

        /// <summary>
        /// "Run time: " and the run time (now when null), in the current culture.
        /// </summary>
        public static string RunTimeFormattedGetter(DateTime? runTime = null)
        {
            return GUIStrings.RunTime + ": " + (runTime ?? DateTime.Now);
        }

        /// <summary>
        /// The title and the current time, without the characters a file name can't hold, e.g.
        /// "History 2024-05-01 1430".
        /// </summary>
        public static string ExportDefaultFilenameGetter(string title)
        {
            string name = $"{title} {DateTime.Now:yyyy-MM-dd HHmm}";
            return string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }
    }
}
