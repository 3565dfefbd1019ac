using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads the local file servers locations can keep their files on.
    /// </summary>
    public class WcfLocalFileServerGetter : AbstractGetter<WcfLocalFileServer>
    {
        public override string Table { get; } = "LocalFileServers";

        protected override string LocalAlias { get; } = "lfs";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "ServerPath", "Notes" };

        public WcfLocalFileServerGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override WcfLocalFileServer ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfLocalFileServer
                {
                    Id = id,
                    ServerPath = ReadString(dr, "ServerPath"),
                    Notes = ReadString(dr, "Notes")
                };
            }
            return null;
        }
    }
}
