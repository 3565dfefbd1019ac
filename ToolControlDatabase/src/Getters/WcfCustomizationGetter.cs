using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads customizations (saved dashboards and tool display layouts).
    /// </summary>
    public class WcfCustomizationGetter : AbstractGetter<WcfCustomization>
    {
        public override string Table { get; } = "Customizations";

        protected override string LocalAlias { get; } = "cust";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "CustomizationType", "Name", "OwnerId", "SerializedData" };

        public WcfCustomizationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// The customizations that are the employee's default, one per type at most.
        /// </summary>
        public List<WcfCustomization> FilterByDefaultForEmployeeId(int employeeId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.ID IN (SELECT CustomizationID FROM EmployeeDefaultCustomizations WHERE EmployeeID = @id)" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@id", SqlDbType.Int, employeeId) });
        }

        /// <summary>
        /// The customizations that are the location's default, one per type at most.
        /// </summary>
        public List<WcfCustomization> FilterByDefaultForLocationId(int locationId)
        {
            return Get(GetDbQuery(new List<string> { $"{Alias}.ID IN (SELECT CustomizationID FROM LocationDefaultCustomizations WHERE LocationID = @id)" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@id", SqlDbType.Int, locationId) });
        }

        public override WcfCustomization ExtractFromDataReader(DbDataReader dr)
        {
            if (ReadNullableInt(dr, "ID") is int id)
            {
                return new WcfCustomization(id, ReadString(dr, "Name"), (CustomizationTypes)ReadInt(dr, "CustomizationType"),
                    ReadNullableInt(dr, "OwnerId"), ReadString(dr, "SerializedData"));
            }
            return null;
        }
    }
}
