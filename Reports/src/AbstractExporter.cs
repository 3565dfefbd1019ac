using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Common;

namespace Reports
{
    /// <summary>
    /// Contains functions for exporting a worksheet to a file, given the title of the log and the data in the worksheet.
    /// </summary>
    public abstract class AbstractExporter
    {
        protected readonly string mTitle;
        protected readonly List<string[]> mRowData;

        protected abstract void ExportData(string filenameClean);

        protected AbstractExporter(string title, List<string[]> rowData)
        {
           mTitle = title;
           mRowData = rowData;
        }

        public void Execute(string filename, bool openFile = false)
        {
            // The path is resolved against the current directory before export, so the writer and
            // the opener see the same absolute file.
            string filenameClean = Path.GetFullPath(filename);

            ExportData(filenameClean);

            // A failure to open is only logged; export errors still propagate.
            if (openFile)
            {
                try
                {
                    // Quoting keeps a path with spaces together as one argument.
                    Process.Start('"' + filenameClean + '"');
                }
                catch (System.Exception e) { Log.Write(e); }
            }
        }
    }
}
