using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads work shifts.
    /// </summary>
    public class WcfShiftGetter : AbstractGetter<WcfShift>
    {
        public override string Table { get; } = "Shifts";

        protected override string LocalAlias { get; } = "sh";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Name", "StartTime", "EndTime", "DayCode" };

        public WcfShiftGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public WcfShift GetByName(string name)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.Name = @name" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty) }).FirstOrDefault();
        }

        public override WcfShift ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfShift
                {
                    Id = id,
                    Name = ReadString(dr, "Name"),
                    StartTime = ReadInt(dr, "StartTime"),
                    EndTime = ReadInt(dr, "EndTime"),
                    DayCode = ReadInt(dr, "DayCode")
                };
            }
            return null;
        }
    }
}
