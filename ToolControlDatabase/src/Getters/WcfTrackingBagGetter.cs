using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads tracking bags (a tagged bag carrying tools through a process) with their tags.
    /// </summary>
    public class WcfTrackingBagGetter : AbstractGetter<WcfTrackingBag>
    {
        public override string Table { get; } = "TrackingBags";

        protected override string LocalAlias { get; } = "tb";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID" };

        public WcfTrackingBagGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags AS {Alias}_tag ON {Alias}_tag.TrackingID = {Alias}.ID", $"{Alias}_tag.Tag AS {Alias}_Tag")
            };
        }

        /// <summary>
        /// The bags no tool in process is in.
        /// </summary>
        public List<WcfTrackingBag> FilterByNoToolInProcess()
        {
            return Get(GetDbQuery(new List<string> { $"NOT EXISTS (SELECT 1 FROM ToolsInProcess WHERE ToolsInProcess.TrackingID = {Alias}.ID)" }), null);
        }

        public override WcfTrackingBag ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfTrackingBag(id) { Tag = ReadString(dr, "Tag") };
            }
            return null;
        }
    }
}
