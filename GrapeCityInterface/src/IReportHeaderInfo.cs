namespace GrapeCityInterface
{
    /// <summary>
    /// Width is in report units and the report sets it when there is no data, so the setter must
    /// work.
    /// </summary>
    public interface IReportHeaderInfo
    {
        //Adjustable header width.
        float Width { get; set; }
        
        //Report column's static (not localized) name.
        string StaticName { get; }

        //Whether or not to show the column in the report.
        bool ReportHideColumn { get; set; }

        //Report column's localized name.
        string GetLocalizedName();
    }
}
