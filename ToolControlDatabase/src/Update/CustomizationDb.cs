using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Customizations and the employee and location defaults
    /// (EmployeeDefaultCustomizations, LocationDefaultCustomizations: one default per owner and
    /// customization type).
    /// </summary>
    public class CustomizationDb : IDbUpdater<WcfCustomization>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public CustomizationDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfCustomization customization)
        {
            customization.ID = Insert(mDbConnection, "Customizations", mUseDbIdentity, "ID", customization.ID, Values(customization));
        }

        public void Update(WcfCustomization customization)
        {
            DbRowHelper.Update(mDbConnection, "Customizations", V("ID", SqlDbType.Int, customization.ID), Values(customization));
        }

        /// <summary>
        /// Deletes the customization and every default that names it.
        /// </summary>
        public void Delete(int customizationId)
        {
            DbRowHelper.Delete(mDbConnection, "EmployeeDefaultCustomizations", V("CustomizationID", SqlDbType.Int, customizationId));
            DbRowHelper.Delete(mDbConnection, "LocationDefaultCustomizations", V("CustomizationID", SqlDbType.Int, customizationId));
            DbRowHelper.Delete(mDbConnection, "Customizations", V("ID", SqlDbType.Int, customizationId));
        }

        public int? GetEmployeeDefaultIdForType(int employeeId, CustomizationTypes type) => GetDefault("EmployeeDefaultCustomizations", "EmployeeID", employeeId, type);

        public int? GetLocationDefaultIdForType(int locationId, CustomizationTypes type) => GetDefault("LocationDefaultCustomizations", "LocationID", locationId, type);

        /// <summary>
        /// Makes the customization the employee's default of its type (replacing another).
        /// </summary>
        public void SetEmployeeDefault(WcfCustomization customization, int employeeId) => SetDefault("EmployeeDefaultCustomizations", "EmployeeID", employeeId, customization);

        public void SetLocationDefault(WcfCustomization customization, int locationId) => SetDefault("LocationDefaultCustomizations", "LocationID", locationId, customization);

        /// <summary>
        /// Removes the customization as the employee's default (another default is left alone).
        /// </summary>
        public void ClearEmployeeDefault(WcfCustomization customization, int employeeId) => ClearDefault("EmployeeDefaultCustomizations", "EmployeeID", employeeId, customization);

        public void ClearLocationDefault(WcfCustomization customization, int locationId) => ClearDefault("LocationDefaultCustomizations", "LocationID", locationId, customization);

        /// <summary>
        /// Makes the customization the default of exactly the given employees (null: of none).
        /// </summary>
        public void UpdateEmployeeRelationships(WcfCustomization customization, List<int> employeeIds) =>
            UpdateRelationships("EmployeeDefaultCustomizations", "EmployeeID", customization, employeeIds);

        public void UpdateLocationRelationships(WcfCustomization customization, List<int> locationIds) =>
            UpdateRelationships("LocationDefaultCustomizations", "LocationID", customization, locationIds);

        private int? GetDefault(string table, string ownerColumn, int ownerId, CustomizationTypes type)
        {
            object id = Scalar(mDbConnection, "SELECT CustomizationID FROM " + table + " WHERE " + ownerColumn + " = @owner AND CustomizationType = @type",
                V("@owner", SqlDbType.Int, ownerId), V("@type", SqlDbType.Int, (int)type));
            return id == null ? (int?)null : System.Convert.ToInt32(id);
        }

        private void SetDefault(string table, string ownerColumn, int ownerId, WcfCustomization customization)
        {
            DbRowHelper.Delete(mDbConnection, table, V(ownerColumn, SqlDbType.Int, ownerId), V("CustomizationType", SqlDbType.Int, (int)customization.CustomizationType));
            InsertRow(mDbConnection, table,
                V(ownerColumn, SqlDbType.Int, ownerId),
                V("CustomizationType", SqlDbType.Int, (int)customization.CustomizationType),
                V("CustomizationID", SqlDbType.Int, customization.ID));
        }

        private void ClearDefault(string table, string ownerColumn, int ownerId, WcfCustomization customization)
        {
            DbRowHelper.Delete(mDbConnection, table, V(ownerColumn, SqlDbType.Int, ownerId), V("CustomizationID", SqlDbType.Int, customization.ID));
        }

        private void UpdateRelationships(string table, string ownerColumn, WcfCustomization customization, List<int> ownerIds)
        {
            var wanted = new HashSet<int>(ownerIds ?? new List<int>());
            List<int> current = LinkTableHelper.GetLinked(mDbConnection, table, "CustomizationID", customization.ID, ownerColumn);
            foreach (int ownerId in current.Where(o => !wanted.Contains(o)))
                ClearDefault(table, ownerColumn, ownerId, customization);
            foreach (int ownerId in wanted.Where(o => !current.Contains(o)))
                SetDefault(table, ownerColumn, ownerId, customization);
        }

        private static DbValue[] Values(WcfCustomization customization)
        {
            return new[]
            {
                V("CustomizationType", SqlDbType.Int, (int)customization.CustomizationType),
                V("Name", SqlDbType.NVarChar, customization.Name ?? string.Empty),
                V("OwnerId", SqlDbType.Int, customization.OwnerId),
                V("SerializedData", SqlDbType.NVarChar, customization.SerializedData ?? string.Empty)
            };
        }
    }
}
