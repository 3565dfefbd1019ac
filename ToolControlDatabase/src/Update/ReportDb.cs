using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Reports (saved custom reports).
    /// </summary>
    public class ReportDb : IDbUpdater<WcfReport>, IDbUpdaterBulk<WcfReport>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public ReportDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfReport report)
        {
            report.Id = Insert(mDbConnection, "Reports", mUseDbIdentity, "ID", report.Id, Values(report));
        }

        public void Add(List<WcfReport> reports)
        {
            var db = new ReportDb(mDbConnection, false);
            reports.ForEach(db.Add);
        }

        public void Update(WcfReport report)
        {
            DbRowHelper.Update(mDbConnection, "Reports", V("ID", SqlDbType.Int, report.Id), Values(report));
        }

        /// <summary>
        /// Deletes the report and the schedules that send it.
        /// </summary>
        public void Delete(int reportId)
        {
            DbRowHelper.Delete(mDbConnection, "ScheduledReports", V("ReportCustomID", SqlDbType.Int, reportId));
            DbRowHelper.Delete(mDbConnection, "Reports", V("ID", SqlDbType.Int, reportId));
        }

        /// <summary>
        /// Deletes the reports the employee owns (the employee is being deactivated).
        /// </summary>
        public void DeleteForEmployeeID(int employeeId)
        {
            foreach (int reportId in ReadInts(mDbConnection, "SELECT ID FROM Reports WHERE Owner = @owner", V("@owner", SqlDbType.Int, employeeId)))
            {
                Delete(reportId);
            }
        }

        private static DbValue[] Values(WcfReport report)
        {
            return new[]
            {
                V("Name", SqlDbType.NVarChar, report.Name ?? string.Empty),
                V("Description", SqlDbType.NVarChar, report.Description ?? string.Empty),
                V("ReportType", SqlDbType.Int, (int)report.ReportType),
                V("Owner", SqlDbType.Int, report.Owner),
                V("Data", SqlDbType.NVarChar, report.Data ?? string.Empty)
            };
        }
    }
}
