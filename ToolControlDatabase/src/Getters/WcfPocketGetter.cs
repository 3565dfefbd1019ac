using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads the trained pockets of device drawers.
    /// </summary>
    public class WcfPocketGetter : AbstractGetter<WcfPocket>
    {
        public override string Table { get; } = "Pockets";

        protected override string LocalAlias { get; } = "pk";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "LocationID", "Drawer", "Tolerance", "ROIID", "MasterToolID", "FoamFilePartNumber", "FoamFileSNumber"
        };

        public WcfPocketGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        private List<WcfPocket> Filter(string filter, params (string name, int value)[] parameters)
        {
            return Get(GetDbQuery(filter), parameters.Select(p => DalFactory.GetDbParameter(p.name, SqlDbType.Int, p.value)).ToList());
        }

        public List<WcfPocket> FilterByDrawerAndDeviceLocation(int drawer, int deviceLocationId)
        {
            return Filter($"{Alias}.Drawer = @drawer AND {Alias}.LocationID = @locationId", ("@drawer", drawer), ("@locationId", deviceLocationId));
        }

        public WcfPocket GetByDrawerAndSNumber(int drawer, int sNumber)
        {
            return Filter($"{Alias}.Drawer = @drawer AND {Alias}.FoamFileSNumber = @sNumber", ("@drawer", drawer), ("@sNumber", sNumber)).FirstOrDefault();
        }

        public WcfPocket GetByRoiId(int roiId)
        {
            return Filter($"{Alias}.ROIID = @roiId", ("@roiId", roiId)).FirstOrDefault();
        }

        /// <summary>
        /// The pocket the tool sits in, or null.
        /// </summary>
        public WcfPocket GetByToolId(int toolId)
        {
            return Filter($"{Alias}.ID = (SELECT PocketID FROM Tools WHERE ID = @toolId)", ("@toolId", toolId)).FirstOrDefault();
        }

        /// <summary>
        /// The pocket of the kit the tool belongs to, or null.
        /// </summary>
        public WcfPocket GetByKitChildToolId(int toolId)
        {
            return Filter($"{Alias}.ID = (SELECT t.PocketID FROM Tools t INNER JOIN ToolsParentChild tpc ON tpc.TopParentId = t.ID WHERE tpc.ChildId = @toolId)",
                ("@toolId", toolId)).FirstOrDefault();
        }

        public override WcfPocket ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfPocket
            {
                ID = id.Value,
                LocationID = ReadInt(dr, "LocationID"),
                Drawer = ReadInt(dr, "Drawer"),
                Tolerance = ReadNullableInt(dr, "Tolerance"),
                ROIID = ReadInt(dr, "ROIID"),
                MasterToolID = ReadInt(dr, "MasterToolID"),
                FoamFilePartNumber = ReadString(dr, "FoamFilePartNumber"),
                FoamFileSNumber = ReadNullableInt(dr, "FoamFileSNumber")
            };
        }
    }
}
