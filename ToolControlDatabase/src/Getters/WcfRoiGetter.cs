using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads the regions of interest: the rectangles of drawer images in which pockets lie.
    /// </summary>
    public class WcfRoiGetter : AbstractGetter<WcfRoi>
    {
        public override string Table { get; } = "ROIs";

        protected override string LocalAlias { get; } = "roi";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "X", "Y", "Width", "Height" };

        public WcfRoiGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// The region of the pocket, or null.
        /// </summary>
        public WcfRoi GetByPocketId(int pocketId)
        {
            return Get(GetDbQuery($"{Alias}.ID = (SELECT ROIID FROM Pockets WHERE ID = @pocketId)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, pocketId) }).FirstOrDefault();
        }

        public override WcfRoi ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfRoi { ID = id.Value, X = ReadInt(dr, "X"), Y = ReadInt(dr, "Y"), Width = ReadInt(dr, "Width"), Height = ReadInt(dr, "Height") };
        }
    }
}
