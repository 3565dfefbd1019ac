using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads profiles with one permission per Permissions value, each read from the bit column of
    /// the same name.
    /// </summary>
    public class WcfProfileGetter : AbstractGetter<WcfProfile>
    {
        public override string Table { get; } = "Profiles";

        protected override string LocalAlias { get; } = "prof";

        protected override List<string> ColumnNames { get; } =
            new List<string> { "ID", "Protected", "Name", "ReplacementProfileId" }.Concat(Enum.GetNames(typeof(Permissions))).ToList();

        public WcfProfileGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// Profiles that have not been replaced.
        /// </summary>
        public List<WcfProfile> FilterByActive()
        {
            return Get(GetDbQuery($"{Alias}.ReplacementProfileId IS NULL"), null);
        }

        public override WcfProfile ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfProfile
            {
                Id = id.Value,
                Protected = ReadBoolean(dr, "Protected"),
                Name = ReadString(dr, "Name"),
                ReplacementProfileId = ReadNullableInt(dr, "ReplacementProfileId"),
                Permissions = Enum.GetNames(typeof(Permissions))
                    .Select(name => new WcfPermission((Permissions)Enum.Parse(typeof(Permissions), name), ReadBoolean(dr, name)))
                    .ToArray()
            };
        }
    }
}
