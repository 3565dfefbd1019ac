using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Common;
using GrapeCity.ActiveReports.Export.Pdf.Section;
using GrapeCityInterface;
using Reports;
using ToolControlDatabase;
using ToolControlReports.Nodes;
using ToolControlReports.Reports;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// Makes the report of a request's kind, reads its rows, and makes and exports the printed
    /// report of them.
    /// </summary>
    public static class ReportFactory
    {
        /// <summary>
        /// The report of the request's kind, shaped by rootNode, or by the kind's own tree when
        /// rootNode is null. The tool states tab's kinds are the reports of the same rows with
        /// their own trees. A kind with no report here throws.
        /// </summary>
        public static AbstractReport CreateReport(WcfReportRequestData request, ReportTreeNode rootNode = null)
        {
            switch (request.ReportType)
            {
                case ReportTypes.ToolInventory:
                case ReportTypes.ToolInventoryStates:
                    return new ToolInventoryReport(request, rootNode);
                case ReportTypes.ToolsIssued:
                case ReportTypes.ToolIssuedStates:
                    return new ToolsIssuedReport(request, rootNode);
                case ReportTypes.ToolStatus:
                case ReportTypes.ToolStatusStates:
                    return new ToolStatusReport(request, rootNode);
                case ReportTypes.ToolMaintenance:
                case ReportTypes.DeviceMaintenance:
                case ReportTypes.ToolMaintenanceStates:
                    return new ToolMaintenanceReport(request, rootNode);
                case ReportTypes.ToolsInProcess:
                case ReportTypes.ToolStateInProcess:
                    return new ToolsInProcessReport(request, rootNode);
                case ReportTypes.MasterToolInventory:
                    return new MasterToolInventoryReport(request, rootNode);
                case ReportTypes.ToolQuantityMonitorReOrder:
                case ReportTypes.ToolQuantityMonitorRestock:
                    return new ToolQuantityMonitorReport(request, rootNode);
                case ReportTypes.EventHistory:
                case ReportTypes.ToolUsage:
                case ReportTypes.DeviceAccess:
                    return new EventLogReport(request, rootNode);
                case ReportTypes.AccessSummary:
                    return new AccessSummaryReport(request, rootNode);
            }

            throw new NotImplementedException(request.ReportType.ToString());
        }

        /// <summary>
        /// The report's rows from the database of the request, or of dbConnection when given.
        /// Without a report, the report is made from the request's saved tree.
        /// </summary>
        public static List<string[]> GetReportData(WcfReportRequestData request, AbstractReport report, DbConnection dbConnection = null)
        {
            report = report ?? CreateReport(request, AbstractReport.DataContractDeserializeReportNodes(request.ReportXmlString));
            if (dbConnection != null)
            {
                return report.GetReportData(request, dbConnection);
            }

            using (DbConnection connection = DalFactory.GetDbConnection(request.DbConnectionString))
            {
                connection.Open();
                return report.GetReportData(request, connection);
            }
        }

        /// <summary>
        /// The printed report of the rows, headed by the report's name, the location and the
        /// report's filters, and the run time in the time zone given. Without headers there is no
        /// printed report (null); GetReportHeaders tells the caller why.
        /// </summary>
        public static StandardSectionReport CreateStandardSectionReport(AbstractReport report, List<ReportHeader> headers, List<string[]> reportData,
            CultureInfo culture, TimeZoneInfo timeZone, WcfLocation currentLocation, bool runReport)
        {
            if (headers.Count == 0)
            {
                return null;
            }

            return new StandardSectionReport(new SectionReportData
            {
                Headers = headers,
                Data = reportData,
                ReportTitle = report.Name,
                FilteredByFormatted = FormatHelper.FilteredByFormattedGetter(currentLocation, report.RootNode, null, false),
                RunTimeFormatted = FormatHelper.RunTimeFormattedGetter(TimeZoneInfo.ConvertTime(DateTime.Now, timeZone)),
                Culture = culture,
                TimeZone = timeZone,
            }, runReport);
        }

        /// <summary>
        /// Writes the report to filename in the form asked for: Csv is a spreadsheet of the shown
        /// columns, the others are the renderer's exports of the report, which is run first. An
        /// existing file is replaced only with overwrite.
        /// </summary>
        public static void ExportReport(StandardSectionReport report, ReportAttachmentTypes attachmentType, string filename, bool overwrite, bool showMessageOnCompletion)
        {
            if (!overwrite && File.Exists(filename))
            {
                throw new IOException($"{filename} exists");
            }

            if (attachmentType == ReportAttachmentTypes.Csv)
            {
                SectionReportData data = report.ReportData;
                List<int> shown = Enumerable.Range(0, data.Headers.Count).Where(i => !data.Headers[i].ReportHideColumn).ToList();
                var subTitles = new List<string> { data.FilteredByFormatted, data.RunTimeFormatted }.Where(s => s != null).ToList();
                // The spreadsheet takes widths in pixels, the report in inches.
                var columns = shown.Select(i => (data.Headers[i].GetLocalizedName(), data.Headers[i].Width * 96d)).ToList();
                new ExcelExporter(data.ReportTitle, subTitles, columns, data.Data.Select(row => shown.Select(i => row[i]).ToArray()).ToList()).Execute(filename);
            }
            else
            {
                report.Run();
                switch (attachmentType)
                {
                    case ReportAttachmentTypes.PDF:
                        using (var pdf = new PdfExport())
                        {
                            pdf.Export(report.Document, filename);
                        }
                        break;
                    case ReportAttachmentTypes.Rtf:
                        report.ExportToRtf(filename);
                        break;
                    case ReportAttachmentTypes.Html:
                        report.ExportToHtml(filename);
                        break;
                    case ReportAttachmentTypes.Tiff:
                        report.ExportToTiff(filename);
                        break;
                    default:
                        throw new NotImplementedException(attachmentType.ToString());
                }
            }

            if (showMessageOnCompletion)
            {
                Log.Write($"Report {report.ReportData.ReportTitle} exported to {filename}");
            }
        }
    }
}
