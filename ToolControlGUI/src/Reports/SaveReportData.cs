namespace ToolControlGUI.Reports
{
    /// <summary>
    /// Holds the name and description entered in the save dialog.
    /// </summary>
    public class SaveReportData //not a MessageOverlay child class, which is suited for return a single property. For 2 custom properties, newly created class for OverlayVM of it
    {
        public string ReportName { get; set; }
        public string ReportDescription { get; set; }
    }
}
