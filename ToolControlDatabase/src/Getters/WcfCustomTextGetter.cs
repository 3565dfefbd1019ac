using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads translated texts, one column per language.
    /// </summary>
    public class WcfCustomTextGetter : AbstractGetter<WcfCustomText>
    {
        public override string Table { get; } = "CustomText";

        protected override string LocalAlias { get; } = "ct";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Localized", "en", "fr", "de", "it", "pt", "es", "ja", "ko", "zh"
        };

        public WcfCustomTextGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override WcfCustomText ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfCustomText
            {
                Id = id.Value,
                Localized = ReadBoolean(dr, "Localized"),
                en = ReadString(dr, "en"),
                fr = ReadString(dr, "fr"),
                de = ReadString(dr, "de"),
                it = ReadString(dr, "it"),
                pt = ReadString(dr, "pt"),
                es = ReadString(dr, "es"),
                ja = ReadString(dr, "ja"),
                ko = ReadString(dr, "ko"),
                zh = ReadString(dr, "zh")
            };
        }
    }
}
