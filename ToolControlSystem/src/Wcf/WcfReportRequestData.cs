using System.Data.Common;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Asks for the rows of one report, either from the local database or from the service. The
    /// connection string is the caller's own and is not sent.
    /// </summary>
    [DataContract]
    public class WcfReportRequestData
    {
        /// <summary>
        /// reportXmlString holds the serialized report nodes; when null it is filled in from the
        /// report before the service is asked. isEmbedded is set by reports shown inside other
        /// screens rather than on the reports screen.
        /// </summary>
        public WcfReportRequestData(ReportTypes reportType, DbConnectionStringBuilder dbConnectionString, string cultureName,
            string timeZoneId, int currentLocationId, string reportXmlString, long reportId, bool isEmbedded = false)
        {
            ReportType = reportType;
            DbConnectionString = dbConnectionString;
            CultureName = cultureName;
            TimeZoneId = timeZoneId;
            CurrentLocationId = currentLocationId;
            ReportXmlString = reportXmlString;
            ReportId = reportId;
            IsEmbedded = isEmbedded;
        }

        [DataMember]
        public ReportTypes ReportType { get; set; }

        public DbConnectionStringBuilder DbConnectionString { get; set; }

        [DataMember]
        public string CultureName { get; set; }

        [DataMember]
        public string TimeZoneId { get; set; }

        [DataMember]
        public int CurrentLocationId { get; set; }

        [DataMember]
        public string ReportXmlString { get; set; }

        /// <summary>
        /// Names the request in the logs.
        /// </summary>
        [DataMember]
        public long ReportId { get; set; }

        [DataMember]
        public bool IsEmbedded { get; set; }
    }
}
