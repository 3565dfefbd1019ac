// Stand-in for the report renderer's rendered document (GrapeCity.ActiveReports.Document.Section):
// only the plain text lines that the stand-in SectionReport.Run writes, which the stand-in exports
// write to a file.
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.ActiveReports.Document.Section
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public class SectionDocument
    {
        private readonly List<string> mLines = new List<string>();

        internal void AddLine(string line)
        {
            mLines.Add(line);
        }

        /// <summary>
        /// Every export writes the lines as they are, whatever its format.
        /// </summary>
        internal void WriteTo(string filePath)
        {
            File.WriteAllLines(filePath, mLines);
        }

        public override string ToString() => string.Join(Environment.NewLine, mLines);
    }
}
