using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Tools. A tool's tag is its row in Tags (Tags.ToolID); its kit parent is
    /// kept by ToolsParentChildDb.
    /// </summary>
    public class ToolsDb : IDbUpdater<WcfTool>, IDbUpdaterBulk<WcfTool>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new tools.
        /// </summary>
        public ToolsDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        #region Writing

        public void Add(WcfTool tool)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO Tools
            (" + (mUseDbIdentity ? string.Empty : "ID, ") + @"Deactivated, PocketID, MasterToolID, DefaultToolID, HomeLocationID, DeviceLocationID,
             CustomerID, SerialNumber, User01, User02, Quantity, QuantityThreshold, ColorTag)
            " + (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (" + (mUseDbIdentity ? string.Empty : "@id, ") + @"@deactivated, @pocketId, @masterToolId, @defaultToolId, @homeLocationId, @deviceLocationId,
             @customerId, @serialNumber, @user01, @user02, @quantity, @quantityThreshold, @colorTag);
            " + (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, tool);
                if (mUseDbIdentity)
                {
                    tool.ID = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
            WriteTag(tool);
        }

        /// <summary>
        /// Writes the tools with their own IDs.
        /// </summary>
        public void Add(List<WcfTool> tools)
        {
            var db = new ToolsDb(mDbConnection, false);
            tools.ForEach(db.Add);
        }

        public void Update(WcfTool tool)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE Tools SET
                Deactivated = @deactivated,
                PocketID = @pocketId,
                MasterToolID = @masterToolId,
                DefaultToolID = @defaultToolId,
                HomeLocationID = @homeLocationId,
                DeviceLocationID = @deviceLocationId,
                CustomerID = @customerId,
                SerialNumber = @serialNumber,
                User01 = @user01,
                User02 = @user02,
                Quantity = @quantity,
                QuantityThreshold = @quantityThreshold,
                ColorTag = @colorTag
                WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, tool);
                command.ExecuteNonQuery();
            }
            WriteTag(tool);
        }

        /// <summary>
        /// Marks the tool deactivated and frees its unique values: customer id, color tag and tag.
        /// </summary>
        public void Deactivate(WcfTool tool)
        {
            Execute(mDbConnection, @"UPDATE Tools SET Deactivated = 1, CustomerID = NULL, ColorTag = NULL WHERE ID = @id;
                DELETE FROM Tags WHERE ToolID = @id;", V("@id", SqlDbType.Int, tool.ID));
        }

        /// <summary>
        /// Removes the tool with its tag.
        /// </summary>
        public void Delete(int toolId)
        {
            Execute(mDbConnection, "DELETE FROM Tags WHERE ToolID = @id; DELETE FROM Tools WHERE ID = @id;", V("@id", SqlDbType.Int, toolId));
        }

        public void ClearTagNotAssignedToTool(int toolId, string tag)
        {
            Execute(mDbConnection, "DELETE FROM Tags WHERE Tag = @tag AND (ToolID IS NULL OR ToolID <> @id)", V("@tag", SqlDbType.NVarChar, tag), V("@id", SqlDbType.Int, toolId));
        }

        /// <summary>
        /// Removes the customer id and color tag from other tools, so this tool can take them.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int toolId, string customerId, int? colorTag)
        {
            UniqueFieldHelper.ClearOthers(mDbConnection, "Tools", "CustomerID", customerId, toolId);
            if (colorTag.HasValue)
            {
                Execute(mDbConnection, "UPDATE Tools SET ColorTag = NULL WHERE ColorTag = @colorTag AND ID <> @id", V("@colorTag", SqlDbType.Int, colorTag.Value), V("@id", SqlDbType.Int, toolId));
            }
        }

        public void UpdatePocket(int toolId, int? pocketId)
        {
            Execute(mDbConnection, "UPDATE Tools SET PocketID = @pocketId WHERE ID = @id", V("@pocketId", SqlDbType.Int, pocketId), V("@id", SqlDbType.Int, toolId));
        }

        /// <summary>
        /// Takes every tool out of the pocket.
        /// </summary>
        public void RemoveToolFromPocket(int pocketId)
        {
            Execute(mDbConnection, "UPDATE Tools SET PocketID = NULL WHERE PocketID = @pocketId", V("@pocketId", SqlDbType.Int, pocketId));
        }

        public void UpdateQuantity(int toolId, decimal quantity)
        {
            Execute(mDbConnection, "UPDATE Tools SET Quantity = @quantity WHERE ID = @id", V("@quantity", SqlDbType.Decimal, quantity), V("@id", SqlDbType.Int, toolId));
        }

        /// <summary>
        /// Makes the location responsible for the tool its home.
        /// </summary>
        public void UpdateToolResponsibility(int toolId, int adminLocationId)
        {
            Execute(mDbConnection, "UPDATE Tools SET HomeLocationID = @locationId WHERE ID = @id", V("@locationId", SqlDbType.Int, adminLocationId), V("@id", SqlDbType.Int, toolId));
        }

        private void WriteTag(WcfTool tool)
        {
            Execute(mDbConnection, "DELETE FROM Tags WHERE ToolID = @id", V("@id", SqlDbType.Int, tool.ID));
            if (!string.IsNullOrEmpty(tool.Tag))
            {
                new TagDb(mDbConnection).Add(new WcfTag(tool.Tag, tool.ID, null, null, null));
            }
        }

        private static void AddParameters(DbCommand command, WcfTool tool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, tool.ID));
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, tool.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, tool.PocketID));
            command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, tool.MasterToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@defaultToolId", SqlDbType.Int, tool.DefaultToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, tool.HomeLocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, tool.DeviceLocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, string.IsNullOrEmpty(tool.CustomerID) ? null : tool.CustomerID));
            command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.NVarChar, tool.SerialNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@user01", SqlDbType.NVarChar, tool.User01));
            command.Parameters.Add(DalFactory.GetDbParameter("@user02", SqlDbType.NVarChar, tool.User02));
            command.Parameters.Add(DalFactory.GetDbParameter("@quantity", SqlDbType.Decimal, tool.Quantity));
            command.Parameters.Add(DalFactory.GetDbParameter("@quantityThreshold", SqlDbType.Decimal, tool.QuantityThreshold));
            command.Parameters.Add(DalFactory.GetDbParameter("@colorTag", SqlDbType.Int, tool.ColorTag));
        }

        #endregion Writing

        #region Reading

        public WcfTool GetById(int toolId)
        {
            return new WcfToolGetter(mDbConnection).GetByPrimaryKey(toolId);
        }

        public WcfTool GetByPocketID(int pocketId)
        {
            return new WcfToolGetter(mDbConnection).GetByPocketId(pocketId);
        }

        public List<int> GetActiveIdForMasterToolId(int masterToolId)
        {
            return new WcfToolGetter(mDbConnection).FilterByMasterToolId(masterToolId, false).Select(t => t.ID).ToList();
        }

        /// <summary>
        /// The number of active tools homed at the location or below it.
        /// </summary>
        public int GetManagedToolCountForLocation(int locationId)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT COUNT(*) FROM Tools t
                INNER JOIN LocationsClosure tree ON tree.Descendant = t.HomeLocationID
                WHERE tree.Ancestor = @locationId AND t.Deactivated = 0", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// The largest tool id below TableCreation.LOCAL_RESERVED_ID_LIMIT, or 0.
        /// </summary>
        public int GetMaxLocalId()
        {
            return new WcfToolGetter(mDbConnection).GetNextAvailableLocalId() - 1;
        }

        /// <summary>
        /// The tool holding the color tag, or null.
        /// </summary>
        public int? GetToolIdFromColorTag(int colorTag)
        {
            using (var command = DalFactory.GetDbCommand("SELECT ID FROM Tools WHERE ColorTag = @colorTag", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@colorTag", SqlDbType.Int, colorTag));
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? (int?)null : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Every active tool with a tag, with its part number and description and whether it is
        /// issued.
        /// </summary>
        public List<ToolTagStateData> GetToolTagStateData()
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT t.ID, mt.PartNumber, mt.Description, tg.Tag,
                    CASE WHEN it.ToolID IS NULL THEN 0 ELSE 1 END AS Issued
                FROM Tools t
                INNER JOIN Tags tg ON tg.ToolID = t.ID
                INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
                LEFT JOIN IssuedTools it ON it.ToolID = t.ID
                WHERE t.Deactivated = 0
                ORDER BY tg.Tag", mDbConnection))
            {
                var states = new List<ToolTagStateData>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        states.Add(new ToolTagStateData
                        {
                            ID = Convert.ToInt32(dr["ID"]),
                            PartNumber = Convert.ToString(dr["PartNumber"]),
                            Description = Convert.ToString(dr["Description"]),
                            Tag = Convert.ToString(dr["Tag"]),
                            Issued = Convert.ToInt32(dr["Issued"]) != 0
                        });
                    }
                }
                return states;
            }
        }

        #endregion Reading

        #region Display

        /// <summary>
        /// The active tools kept at the location (device or home location), as displays.
        /// </summary>
        public List<ToolDisplay> DisplayGetActiveForLocation(int locationId)
        {
            var cache = new ToolDisplayCache(mDbConnection, null);
            return new WcfToolDisplayGetter(mDbConnection, null, cache.StatusTypes.ToList())
                .FilterByLocationId(locationId)
                .Select(d => ToolDisplayFactory.CreateToolDisplay(d, cache))
                .ToList();
        }

        /// <summary>
        /// The tool as a display when it is active and kept at the location, else null.
        /// </summary>
        public ToolDisplay DisplayGetActiveByIdForLocation(int toolId, int locationId, ToolDisplayCache cache)
        {
            WcfToolDisplay display = new WcfToolDisplayGetter(mDbConnection, null, cache.StatusTypes.ToList()).GetByToolIdAndLocationId(toolId, locationId);
            return display == null ? null : ToolDisplayFactory.CreateToolDisplay(display, cache);
        }

        /// <summary>
        /// The tool as a display, with its master tool, location, issue, statuses and
        /// maintenances; null for a null tool. The maintenance types are those already read by the
        /// caller.
        /// </summary>
        public ToolDisplay DisplayAddRelationships(WcfTool tool, ToolDisplayCache cache, List<WcfMaintenanceType> maintenanceTypes)
        {
            if (tool == null)
                return null;
            WcfToolDisplay display = new WcfToolDisplayGetter(mDbConnection, null, cache.StatusTypes.ToList()).Build(tool);
            if (maintenanceTypes != null)
            {
                foreach (WcfToolMaintenanceDisplay maintenance in display.Maintenance.Where(m => m.MasterMaintenance != null))
                {
                    maintenance.Type = maintenanceTypes.FirstOrDefault(t => t.Id == maintenance.MasterMaintenance.MaintenanceTypeId) ?? maintenance.Type;
                }
            }
            return ToolDisplayFactory.CreateToolDisplay(display, cache);
        }

        #endregion Display
    }
}
