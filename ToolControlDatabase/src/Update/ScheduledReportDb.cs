using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ScheduledReports.
    /// </summary>
    public class ScheduledReportDb : IDbUpdater<WcfScheduledReport>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public ScheduledReportDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfScheduledReport report)
        {
            report.Id = Insert(mDbConnection, "ScheduledReports", mUseDbIdentity, "ID", report.Id, Values(report));
        }

        public void Update(WcfScheduledReport report)
        {
            DbRowHelper.Update(mDbConnection, "ScheduledReports", V("ID", SqlDbType.Int, report.Id), Values(report));
        }

        public void Delete(int id)
        {
            DbRowHelper.Delete(mDbConnection, "ScheduledReports", V("ID", SqlDbType.Int, id));
        }

        public void DeleteForEmployeeId(int employeeId)
        {
            DbRowHelper.Delete(mDbConnection, "ScheduledReports", V("DestEmployeeID", SqlDbType.Int, employeeId));
        }

        public void DeleteForGroupId(int groupId)
        {
            DbRowHelper.Delete(mDbConnection, "ScheduledReports", V("DestGroupID", SqlDbType.Int, groupId));
        }

        public void DeleteForLocationId(int locationId)
        {
            DbRowHelper.Delete(mDbConnection, "ScheduledReports", V("LocationID", SqlDbType.Int, locationId));
        }

        private static DbValue[] Values(WcfScheduledReport report)
        {
            return new[]
            {
                V("LocationID", SqlDbType.Int, report.LocationId),
                V("Description", SqlDbType.NVarChar, report.Description ?? string.Empty),
                V("ReportStandardID", SqlDbType.Int, report.ReportStandardId == null ? (int?)null : (int)report.ReportStandardId.Value),
                V("ReportCustomID", SqlDbType.Int, report.ReportCustomId),
                V("AttachmentType", SqlDbType.Int, (int)report.AttachmentType),
                V("DestEmployeeID", SqlDbType.Int, report.DestEmployeeId),
                V("DestGroupID", SqlDbType.Int, report.DestGroupId),
                V("Language", SqlDbType.Int, (int)report.Language),
                V("DateTimeFormat", SqlDbType.NVarChar, report.DateTimeFormat ?? string.Empty),
                V("TimeZoneID", SqlDbType.NVarChar, report.TimeZoneId ?? string.Empty),
                V("TimeOfDayMinutes", SqlDbType.Int, report.TimeOfDayMinutes),
                V("DayOfWeek", SqlDbType.Int, report.DayOfWeek),
                V("DayOfMonth", SqlDbType.Int, report.DayOfMonth)
            };
        }
    }
}
