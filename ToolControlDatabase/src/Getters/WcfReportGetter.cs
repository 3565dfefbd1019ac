using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads saved (custom) reports. A report without an owner is shared with everyone.
    /// </summary>
    public class WcfReportGetter : AbstractGetter<WcfReport>
    {
        public override string Table { get; } = "Reports";

        protected override string LocalAlias { get; } = "rep";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Name", "Description", "ReportType", "Owner", "Data" };

        public WcfReportGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// The reports the employee owns; with returnAll also the shared ones (no owner).
        /// </summary>
        public List<WcfReport> FilterByOwnerId(int ownerId, bool returnAll = false)
        {
            string filter = returnAll ? $"({Alias}.Owner = @owner OR {Alias}.Owner IS NULL)" : $"{Alias}.Owner = @owner";
            return Get(GetDbQuery(new List<string> { filter }), new List<DbParameter> { DalFactory.GetDbParameter("@owner", SqlDbType.Int, ownerId) });
        }

        /// <summary>
        /// The report with the name among the owner's reports (a null owner: the shared reports),
        /// or null.
        /// </summary>
        public WcfReport GetByNameForOwnerId(string name, int? ownerId)
        {
            var filters = new List<string> { $"{Alias}.Name = @name", ownerId == null ? $"{Alias}.Owner IS NULL" : $"{Alias}.Owner = @owner" };
            var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty) };
            if (ownerId != null)
                parameters.Add(DalFactory.GetDbParameter("@owner", SqlDbType.Int, ownerId.Value));
            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        public override WcfReport ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfReport(id, ReadString(dr, "Name"), ReadString(dr, "Description"), (ReportTypes)ReadInt(dr, "ReportType"),
                    ReadNullableInt(dr, "Owner"), ReadString(dr, "Data"));
            }
            return null;
        }
    }
}
