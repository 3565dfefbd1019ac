using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads pallets: a tool pocket that lies in a pallet pocket (a removable insert) of the same
    /// drawer.
    /// </summary>
    public class WcfPalletGetter : AbstractGetter<WcfPallet>
    {
        public override string Table { get; } = "Pallets";

        protected override string LocalAlias { get; } = "pal";

        protected override List<string> ColumnNames { get; } = new List<string> { "LocationID", "PalletPocketID", "ToolPocketID" };

        public WcfPalletGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override string PrimaryKey => Alias + "_ToolPocketID";

        /// <summary>
        /// The key is the tool pocket: a tool pocket lies in one pallet at most.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".ToolPocketID = @toolPocketId", DalFactory.GetDbParameter("@toolPocketId", SqlDbType.Int, key))
            };
        }

        /// <summary>
        /// The pallets whose pallet pocket is in the drawer.
        /// </summary>
        public List<WcfPallet> FilterByDrawerNumber(int drawer)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.PalletPocketID IN (SELECT ID FROM Pockets WHERE Drawer = @drawer)" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer) });
        }

        public override WcfPallet ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ToolPocketID") is int toolPocketId)
            {
                return new WcfPallet
                {
                    LocationID = ReadInt(dr, "LocationID"),
                    PalletPocketID = ReadInt(dr, "PalletPocketID"),
                    ToolPocketID = toolPocketId
                };
            }
            return null;
        }
    }
}
