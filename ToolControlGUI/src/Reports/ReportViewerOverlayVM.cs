/*
 * Backs the report viewer overlay, which holds a report that is already built. Close finishes the
 * overlay. Export asks for a target file through a save dialog and then writes the report with
 * ReportFactory. The export type arrives as the command parameter. GetExportSaveFileDialog is
 * public and static, and sets the dialog's default extension and filter for each attachment type.
 */
using GrapeCity.ActiveReports.Export.Pdf;
using GrapeCity.ActiveReports.Export.Word.Section;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Export.Xml;
using System.IO.Pipes;
using System.Printing;
using System.Windows.Input;
using Common;
using GrapeCityInterface;
using Microsoft.Win32;
using ToolControlGUI.Shared;
using ToolControlReports;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Reports
{
    public class ReportViewerOverlayVM : AbstractOverlayVM
    {
        private readonly WcfReportRequestData mReportRequest;

        public StandardSectionReport Report { get; }

        public ICommand CloseCommand { get; }
        public ICommand ExportCommand { get; }

        public ReportViewerOverlayVM(IDisplayManagerInfo info, WcfReportRequestData reportRequest, StandardSectionReport report) : base(info, 0, null)
        {
            mReportRequest = reportRequest;
            Report = report;

            CloseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportViewer_Close, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => OnClose(),
            };
            ExportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportViewer_Export, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => CanExecute(x),
                ExecuteDelegate = x => ExportExecute(x),
            };
        }

        /// <summary>
        /// Enables Export only for a non-null parameter whose int value is zero or more.
        /// </summary>
        private bool CanExecute(object x)
        {
            if (x == null)
                return false;

            return (int) x >= 0;
        }

        private void ExportExecute(object x)
        {
            string filename = null;
            ReportAttachmentTypes attachmentType = (ReportAttachmentTypes) x;
            // The dialog is shown through the UI-thread helper because
            // GetExportFileNameMustBeRunOnUiThread opens a modal window. A null file name, meaning
            // the dialog was not confirmed, skips the export entirely.
            filename = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => GetExportFileNameMustBeRunOnUiThread(attachmentType));
            
            if (filename != null)
            {
                // With overwrite false and showMessageOnCompletion true, the export is followed by
                // a MessageOverlayVM and a log entry.
                ReportFactory.ExportReport(Report, attachmentType, filename, overwrite: false, showMessageOnCompletion: true);
                new MessageOverlayVM(GUIStrings.ExportComplete, Info).Launch();
                Log.Write("Export of " + filename + " complete.");
            }
        }

        public static SaveFileDialog GetExportSaveFileDialog(string defaultFileName, ReportAttachmentTypes attachmentType)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = defaultFileName;
            switch (attachmentType)
            {
                case ReportAttachmentTypes.PDF:
                    saveFileDialog.DefaultExt = ".pdf";
                    saveFileDialog.Filter = "PDF Files (*.pdf)|*.pdf|All Files (*.*)|*.*";
                    break;

                case ReportAttachmentTypes.Csv:
                    saveFileDialog.DefaultExt = ".xlsx";
                    saveFileDialog.Filter = "Text Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*";
                    break;
                case ReportAttachmentTypes.Rtf:
                    saveFileDialog.DefaultExt = ".rtf";
                    saveFileDialog.Filter = "Rich-Text Files (*.rtf)|*.rtf|All Files (*.*)|*.*";
                    break;
                case ReportAttachmentTypes.Html:
                    saveFileDialog.DefaultExt = ".html";
                    saveFileDialog.Filter = "HTML Files (*.html)|*.html|All Files (*.*)|*.*";
                    break;
                case ReportAttachmentTypes.Tiff:
                    saveFileDialog.DefaultExt = ".tiff";
                    saveFileDialog.Filter = "TIFF Files (*.tiff)|*.tiff|All Files (*.*)|*.*";
                    break;
                // An unrecognised type is only logged. The dialog is still returned, with just its
                // FileName set and no extension or filter.
                default:
                    Log.Write($"Unexpected report export type request {attachmentType}");
                    break;
            }

            return saveFileDialog;
        }

        private string GetExportFileNameMustBeRunOnUiThread(ReportAttachmentTypes attachmentType)
        {
            // The suggested file name is derived from the report's title by FormatHelper.
            SaveFileDialog saveFileDialog =GetExportSaveFileDialog(FormatHelper.ExportDefaultFilenameGetter(Report.ReportData.ReportTitle), attachmentType);
           
            bool? result = saveFileDialog.ShowDialog();
            // ShowDialog returns a bool?. Only true counts as a chosen file, while false and null
            // both give a null name.
            if (result == true)
            {
                return saveFileDialog.FileName;
            }

            return null;
        }

        private void OnClose()
        {
            OnFinished();
        }

    }
}
