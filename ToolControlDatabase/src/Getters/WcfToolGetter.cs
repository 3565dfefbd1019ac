using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads tools with their tag (Tags.ToolID) and kit parent (ToolsParentChild.ChildId).
    /// </summary>
    public class WcfToolGetter : AbstractGetter<WcfTool>
    {
        public override string Table { get; } = "Tools";

        protected override string LocalAlias { get; } = "t";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "PocketID", "MasterToolID", "DefaultToolID", "HomeLocationID", "DeviceLocationID",
            "CustomerID", "SerialNumber", "User01", "User02", "Quantity", "QuantityThreshold", "ColorTag"
        };

        public WcfToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// The alias of the joined Tags table, for filters on the tag.
        /// </summary>
        public string TagAlias => Alias + "_tg";

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags AS {TagAlias} ON {TagAlias}.ToolID = {Alias}.ID", $"{TagAlias}.Tag AS {Alias}_Tag"),
                new BasicQueryBuilder($"LEFT JOIN ToolsParentChild AS {Alias}_tpc ON {Alias}_tpc.ChildId = {Alias}.ID", $"{Alias}_tpc.ParentId AS {Alias}_ParentToolID")
            };
        }

        private List<WcfTool> Filter(string filter, params (string name, SqlDbType type, object value)[] parameters)
        {
            return Get(GetDbQuery(filter), parameters.Select(p => DalFactory.GetDbParameter(p.name, p.type, p.value)).ToList());
        }

        public List<WcfTool> FilterByDeviceLocationId(int deviceLocationId)
        {
            return Filter($"{Alias}.DeviceLocationID = @locationId", ("@locationId", SqlDbType.Int, deviceLocationId));
        }

        public List<WcfTool> FilterByHomeLocationId(int homeLocationId)
        {
            return Filter($"{Alias}.HomeLocationID = @locationId", ("@locationId", SqlDbType.Int, homeLocationId));
        }

        /// <summary>
        /// Tools homed at the location or below it.
        /// </summary>
        public List<WcfTool> FilterByLocationId(int locationId)
        {
            return Filter($"{Alias}.HomeLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @locationId)",
                ("@locationId", SqlDbType.Int, locationId));
        }

        public List<WcfTool> FilterByMasterToolId(int masterToolId, bool includeDeactivated = true)
        {
            return Filter($"{Alias}.MasterToolID = @masterToolId" + (includeDeactivated ? string.Empty : $" AND {Alias}.Deactivated = 0"),
                ("@masterToolId", SqlDbType.Int, masterToolId));
        }

        /// <summary>
        /// Tools numbered without the service (IDs below TableCreation.LOCAL_RESERVED_ID_LIMIT).
        /// </summary>
        public List<WcfTool> FilterByLocalId()
        {
            return Filter($"{Alias}.ID < @limit", ("@limit", SqlDbType.Int, TableCreation.LOCAL_RESERVED_ID_LIMIT));
        }

        public List<WcfTool> FilterByNonLocalId()
        {
            return Filter($"{Alias}.ID >= @limit", ("@limit", SqlDbType.Int, TableCreation.LOCAL_RESERVED_ID_LIMIT));
        }

        /// <summary>
        /// Active tools of the master tool at the parent's device that are in no kit and are not
        /// the parent itself.
        /// </summary>
        public List<WcfTool> FilterByChildCandidates(int masterToolId, WcfTool parentTool)
        {
            return Filter($@"{Alias}.MasterToolID = @masterToolId AND {Alias}.Deactivated = 0 AND {Alias}.DeviceLocationID = @deviceLocationId
                AND {Alias}.ID <> @parentId AND {Alias}_tpc.ChildId IS NULL",
                ("@masterToolId", SqlDbType.Int, masterToolId), ("@deviceLocationId", SqlDbType.Int, parentTool.DeviceLocationID),
                ("@parentId", SqlDbType.Int, parentTool.ID));
        }

        public WcfTool GetByCustomerId(string customerId)
        {
            return Filter($"{Alias}.CustomerID = @customerId", ("@customerId", SqlDbType.NVarChar, customerId)).FirstOrDefault();
        }

        public WcfTool GetByPocketId(int pocketId)
        {
            return Filter($"{Alias}.PocketID = @pocketId", ("@pocketId", SqlDbType.Int, pocketId)).FirstOrDefault();
        }

        public override WcfTool ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfTool(id.Value, ReadBoolean(dr, "Deactivated"), ReadInt(dr, "MasterToolID"), ReadInt(dr, "DefaultToolID"),
                ReadInt(dr, "HomeLocationID"), ReadInt(dr, "DeviceLocationID"), ReadNullableInt(dr, "PocketID"), ReadNullableInt(dr, "ParentToolID"),
                ReadString(dr, "CustomerID"), ReadString(dr, "SerialNumber"), ReadString(dr, "User01"), ReadString(dr, "User02"),
                ReadDecimal(dr, "Quantity"), ReadNullableDecimal(dr, "QuantityThreshold"), ReadNullableInt(dr, "ColorTag"), ReadString(dr, "Tag"));
        }
    }
}
