using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads the statuses set on tools, keyed by tool and status.
    /// </summary>
    public class WcfToolStatusGetter : AbstractGetter<WcfToolStatus>
    {
        public override string Table { get; } = "ToolStatus";

        protected override string LocalAlias { get; } = "ts";

        protected override List<string> ColumnNames { get; } = new List<string> { "ToolID", "StatusID", "Info", "EmployeeID", "DateApplied" };

        public WcfToolStatusGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_ToolID";

        public List<WcfToolStatus> FilterByToolId(int toolId)
        {
            return Get(GetDbQuery($"{Alias}.ToolID = @toolId"), new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) });
        }

        /// <summary>
        /// The statuses of the tool whose status type raises an alert.
        /// </summary>
        public List<WcfToolStatus> FilterByAlertedStatusAndToolId(int toolId)
        {
            return Get(GetDbQuery($"{Alias}.ToolID = @toolId AND {Alias}.StatusID IN (SELECT ID FROM StatusTypes WHERE GenerateAlert = 1)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) });
        }

        public WcfToolStatus GetByToolIdAndStatusId(int toolId, int statusId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.ToolID = @toolId", $"{Alias}.StatusID = @statusId" }),
                new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId),
                    DalFactory.GetDbParameter("@statusId", SqlDbType.Int, statusId)
                }).FirstOrDefault();
        }

        public override WcfToolStatus ExtractFromDataReader(DbDataReader dr)
        {
            var toolId = ReadNullableInt(dr, "ToolID");
            if (toolId == null)
                return null;

            return new WcfToolStatus
            {
                ToolID = toolId.Value,
                StatusID = ReadInt(dr, "StatusID"),
                Info = ReadNullableInt(dr, "Info"),
                EmployeeID = ReadNullableInt(dr, "EmployeeID"),
                DateApplied = ReadDateTime(dr, "DateApplied")
            };
        }
    }
}
