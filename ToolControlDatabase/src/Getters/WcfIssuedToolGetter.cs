/*
 * Reads rows of the IssuedTools table, keyed by ToolID, into WcfIssuedTool objects. It supplies
 * the primary key filter and the max-id query. Creating a new local id is not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Update;

namespace ToolControlDatabase.Getters
{
    public class WcfIssuedToolGetter : AbstractGetter<WcfIssuedTool>
    {
        protected override List<string> ColumnNames { get; } = new List<string> {"ToolID", "LoggingToolID", "EmployeeID",
            "LocationID", "GenericID", "WorkOrder", "IssuedTime", "InTransit",
            "Quantity", "IssueBehavior" };

        public WcfIssuedToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table
        {
            get { return "IssuedTools"; }
        }

        protected override string LocalAlias
        {
            get { return "it"; }
        }

        internal override string PrimaryKey
        {
            // Refers to the aliased column name in the result set, not the raw table column.
            get { return Alias + "_ToolID"; }
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".ToolID = @targetId",
                    DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };
        }

        public override int GetMaxId()
        {
            return GetMaxId("ToolID");
        }

        public override int GetNextAvailableLocalId()
        {
            // Callers must not request new ids for issued tools; this always throws.
            throw new NotSupportedException();
        }

        public override WcfIssuedTool ExtractFromDataReader(DbDataReader dr)
        {
            var toolId = ReadNullableInt(dr, "ToolID");
            // A null ToolID means the LEFT JOIN found no issued row, so null is returned instead
            // of an object.
            if (!toolId.HasValue)
                return null;

            return new WcfIssuedTool
            {
                ToolId = toolId.Value,
                LoggingToolId = ReadInt(dr, "LoggingToolID"),
                EmployeeId = ReadInt(dr, "EmployeeID"),
                LocationId = ReadNullableInt(dr, "LocationID"),
                GenericId = ReadNullableInt(dr, "GenericID"),
                WorkOrder = ReadString(dr, "WorkOrder"),
                IssuedTime = ReadDateTime(dr, "IssuedTime"),
                InTransit = ReadBoolean(dr, "InTransit"),
                Quantity = ReadDecimal(dr, "Quantity"),
                IssueBehavior = (IssueBehavior)ReadInt(dr, "IssueBehavior"),
            };
        }
    }
}
