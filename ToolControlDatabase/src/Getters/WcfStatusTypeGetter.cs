using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads status types with their name and abbreviation texts. The behavior is stored as the
    /// GenerateAlert, GenerateWarning and HideIssuedTool bits.
    /// </summary>
    public class WcfStatusTypeGetter : AbstractGetter<WcfStatusType>
    {
        private WcfCustomTextGetter mNameTextGetter;
        private WcfCustomTextGetter mAbbrevTextGetter;

        public override string Table { get; } = "StatusTypes";

        protected override string LocalAlias { get; } = "st";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Background", "SupportedDevices", "Protected", "GenerateWarning", "GenerateAlert", "HideIssuedTool",
            "ReturnClearPrompt", "BlockSetPresent", "AndonCustomBehavior", "UndefinedState"
        };

        public WcfStatusTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mNameTextGetter = new WcfCustomTextGetter(mDbConnection, Alias + "_n", $"ID = {Alias}.NameTextID");
            mAbbrevTextGetter = new WcfCustomTextGetter(mDbConnection, Alias + "_a", $"ID = {Alias}.AbbrevTextID");
            return new List<IQueryBuilder> { mNameTextGetter, mAbbrevTextGetter };
        }

        /// <summary>
        /// The status types that at least one tool carries.
        /// </summary>
        public List<WcfStatusType> FilterByAssignedToTools()
        {
            return Get(GetDbQuery($"EXISTS (SELECT 1 FROM ToolStatus WHERE ToolStatus.StatusID = {Alias}.ID)"), null);
        }

        public override WcfStatusType ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            StatusTypeBehaviors behavior = ReadBoolean(dr, "GenerateAlert") ? StatusTypeBehaviors.Alert
                : ReadBoolean(dr, "GenerateWarning") ? StatusTypeBehaviors.Warning
                : ReadBoolean(dr, "HideIssuedTool") ? StatusTypeBehaviors.ManagedOutOfBox
                : StatusTypeBehaviors.InfoOnly;

            return new WcfStatusType
            {
                Id = id.Value,
                NameText = mNameTextGetter.ExtractFromDataReader(dr),
                AbbrevText = mAbbrevTextGetter.ExtractFromDataReader(dr),
                Background = ReadString(dr, "Background"),
                SupportedDevices = (StatusTypeSupportedDevices)ReadInt(dr, "SupportedDevices"),
                Behavior = behavior,
                ReturnClearPrompt = ReadBoolean(dr, "ReturnClearPrompt"),
                BlockSetPresent = ReadBoolean(dr, "BlockSetPresent"),
                AndonCustomBehavior = ReadInt(dr, "AndonCustomBehavior"),
                Protected = ReadBoolean(dr, "Protected"),
                UndefinedState = ReadBoolean(dr, "UndefinedState")
            };
        }
    }
}
