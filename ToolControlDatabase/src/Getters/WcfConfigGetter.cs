using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads location configurations, keyed by LocationID.
    /// </summary>
    public class WcfConfigGetter : AbstractGetter<WcfConfig>
    {
        public override string Table { get; } = "Configs";

        protected override string LocalAlias { get; } = "cfg";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "LocationID", "LocalFileServerId", "ArchiveImageOpenSaved", "ArchiveImageCloseSaved", "ReturnOthersToolPrompt",
            "InactivityTimeoutSeconds", "DrawerOpenTimeoutSeconds", "LockAtDrawerOpenTimeout", "CompleteDrawerOpenForce", "Language",
            "WorkOrderEntryEnabled", "VerifyRequires2ndBadge", "ArchiveImageQuality", "LogOutAlertWarning", "AudioAlertLevel",
            "RequireEmployeeSignature", "IssuedToolLockOut", "CribSessionTimeoutSeconds", "CompleteCribSessionOnBadgeScan",
            "RequireKitLocationInspection", "AdminSessionTimeoutSeconds", "PortalSessionTimeoutSeconds", "SuppressWorkLocationsPrompt",
            "ToolCribNoAttendantSessions"
        };

        public WcfConfigGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_LocationID";

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<System.Tuple<string, DbParameter>>
            {
                new System.Tuple<string, DbParameter>(Alias + ".LocationID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };
        }

        /// <summary>
        /// The configuration that applies at the location: its own, else that of the nearest
        /// ancestor that has one. Null when none has.
        /// </summary>
        public WcfConfig GetAppliedConfigForLocationId(int locationId)
        {
            var joins = $"INNER JOIN LocationsClosure AS {Alias}_tree ON {Alias}_tree.Ancestor = {Alias}.LocationID";
            return Get(GetDbQuery(new List<string> { $"{Alias}_tree.Descendant = @locationId" }, joins, $"ORDER BY {Alias}_tree.Depth"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) }).FirstOrDefault();
        }

        public override WcfConfig ExtractFromDataReader(DbDataReader dr)
        {
            var locationId = ReadNullableInt(dr, "LocationID");
            if (locationId == null)
                return null;

            return new WcfConfig
            {
                LocationId = locationId.Value,
                LocalFileServerId = ReadNullableInt(dr, "LocalFileServerId"),
                ArchiveImageOpenSaved = ReadBoolean(dr, "ArchiveImageOpenSaved"),
                ArchiveImageCloseSaved = ReadBoolean(dr, "ArchiveImageCloseSaved"),
                ReturnOthersToolPrompt = ReadBoolean(dr, "ReturnOthersToolPrompt"),
                InactivityTimeoutSeconds = ReadInt(dr, "InactivityTimeoutSeconds"),
                DrawerOpenTimeoutSeconds = ReadInt(dr, "DrawerOpenTimeoutSeconds"),
                LockAtDrawerOpenTimeout = ReadBoolean(dr, "LockAtDrawerOpenTimeout"),
                CompleteDrawerOpenForce = ReadBoolean(dr, "CompleteDrawerOpenForce"),
                Language = (Languages)ReadInt(dr, "Language"),
                WorkOrderEntryEnabled = ReadBoolean(dr, "WorkOrderEntryEnabled"),
                VerifyRequires2ndBadge = ReadBoolean(dr, "VerifyRequires2ndBadge"),
                ArchiveImageQuality = ReadInt(dr, "ArchiveImageQuality"),
                LogOutAlertWarning = ReadInt(dr, "LogOutAlertWarning"),
                AudioAlertLevel = (AudioAlertLevel)ReadInt(dr, "AudioAlertLevel"),
                RequireEmployeeSignature = ReadBoolean(dr, "RequireEmployeeSignature"),
                IssuedToolLockOut = (IssuedToolLockOutMode)ReadInt(dr, "IssuedToolLockOut"),
                CribSessionTimeoutSeconds = ReadInt(dr, "CribSessionTimeoutSeconds"),
                CompleteCribSessionOnBadgeScan = ReadBoolean(dr, "CompleteCribSessionOnBadgeScan"),
                RequireKitLocationInspection = ReadBoolean(dr, "RequireKitLocationInspection"),
                AdminSessionTimeoutSeconds = ReadInt(dr, "AdminSessionTimeoutSeconds"),
                PortalSessionTimeoutSeconds = ReadInt(dr, "PortalSessionTimeoutSeconds"),
                SuppressWorkLocationsPrompt = ReadBoolean(dr, "SuppressWorkLocationsPrompt"),
                ToolCribNoAttendantSessions = ReadBoolean(dr, "ToolCribNoAttendantSessions")
            };
        }
    }
}
