using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for PendingUpdates: changes still to be sent to a device (on the service) or
    /// to the service (on a device). One row per update type, object, tool and location; queuing
    /// the same update again only renews its time.
    /// </summary>
    public class PendingUpdateDb
    {
        private readonly DbConnection mDbConnection;

        public PendingUpdateDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Writes the updates into the given table (PendingUpdates or a table of its shape) as
        /// they are.
        /// </summary>
        public void Add(List<WcfPendingUpdate> updates, string tableName)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("UpdateType", typeof(int));
                table.Columns.Add("UpdateID", typeof(int));
                table.Columns.Add("ToolID", typeof(int));
                table.Columns.Add("LocationID", typeof(int));
                table.Columns.Add("TimeUpdated", typeof(DateTime));
                updates.ForEach(u => table.Rows.Add((int)u.UpdateType, u.UpdateId, u.ToolId, u.LocationId, u.TimeUpdated));
                DalFactory.BulkInsert(mDbConnection, tableName, table);
            }
        }

        /// <summary>
        /// Queues the update, or renews the time of the same queued update.
        /// </summary>
        public void UpdateForDevice(WcfPendingUpdate update)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE PendingUpdates SET TimeUpdated = @timeUpdated
                WHERE UpdateType = @updateType AND UpdateID = @updateId AND ToolID = @toolId AND LocationID = @locationId", mDbConnection))
            {
                AddParameters(command, update);
                if (command.ExecuteNonQuery() > 0)
                {
                    return;
                }
            }
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO PendingUpdates (UpdateType, UpdateID, ToolID, LocationID, TimeUpdated)
                VALUES (@updateType, @updateId, @toolId, @locationId, @timeUpdated)", mDbConnection))
            {
                AddParameters(command, update);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Queues each update with the given time.
        /// </summary>
        public void UpdateForDevice(List<WcfPendingUpdate> updates, DateTime timeUpdated)
        {
            foreach (var update in updates)
            {
                update.TimeUpdated = timeUpdated;
                UpdateForDevice(update);
            }
        }

        /// <summary>
        /// Queues the update for every active device, each at its inventory location.
        /// </summary>
        public void UpdateForActiveDevices(WcfPendingUpdate update)
        {
            var locationIds = new List<int>();
            using (var command = DalFactory.GetDbCommand(@"SELECT d.InventoryLocationID FROM Devices d
                INNER JOIN Locations l ON l.ID = d.InventoryLocationID WHERE l.Deactivated = 0", mDbConnection))
            using (var dr = command.ExecuteReader())
            {
                while (dr.Read())
                {
                    locationIds.Add(Convert.ToInt32(dr[0]));
                }
            }
            foreach (int locationId in locationIds)
            {
                UpdateForDevice(new WcfPendingUpdate
                {
                    UpdateType = update.UpdateType,
                    UpdateId = update.UpdateId,
                    ToolId = update.ToolId,
                    LocationId = locationId,
                    TimeUpdated = update.TimeUpdated
                });
            }
        }

        /// <summary>
        /// The update queued first, or null when none is queued.
        /// </summary>
        public WcfPendingUpdate GetTopPriority()
        {
            return Get(DalFactory.SelectTop("* FROM PendingUpdates ORDER BY ID", "1"), null).FirstOrDefault();
        }

        public List<WcfPendingUpdate> GetAllUpdatesForToolID(int toolId)
        {
            return Get("SELECT * FROM PendingUpdates WHERE ToolID = @toolId ORDER BY ID", toolId);
        }

        /// <summary>
        /// Removes the queued update unless it was queued again after the given one.
        /// </summary>
        public void Delete(WcfPendingUpdate update)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM PendingUpdates
                WHERE UpdateType = @updateType AND UpdateID = @updateId AND ToolID = @toolId AND LocationID = @locationId
                AND TimeUpdated <= @timeUpdated", mDbConnection))
            {
                AddParameters(command, update);
                command.ExecuteNonQuery();
            }
        }

        public void DeleteAllForToolId(int toolId)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM PendingUpdates WHERE ToolID = @toolId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The largest object id below TableCreation.LOCAL_RESERVED_ID_LIMIT queued with the
        /// update type, or 0.
        /// </summary>
        public int GetMaxLocalId(PendingUpdateTypes updateType)
        {
            using (var command = DalFactory.GetDbCommand("SELECT MAX(UpdateID) FROM PendingUpdates WHERE UpdateType = @updateType AND UpdateID < @limit", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@updateType", SqlDbType.Int, (int)updateType));
                command.Parameters.Add(DalFactory.GetDbParameter("@limit", SqlDbType.Int, TableCreation.LOCAL_RESERVED_ID_LIMIT));
                return ToInt(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// The largest tool id below TableCreation.LOCAL_RESERVED_ID_LIMIT with a queued update, or
        /// 0.
        /// </summary>
        public int GetMaxLocalToolId()
        {
            using (var command = DalFactory.GetDbCommand("SELECT MAX(ToolID) FROM PendingUpdates WHERE ToolID < @limit", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@limit", SqlDbType.Int, TableCreation.LOCAL_RESERVED_ID_LIMIT));
                return ToInt(command.ExecuteScalar());
            }
        }

        private static int ToInt(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        private static void AddParameters(DbCommand command, WcfPendingUpdate update)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@updateType", SqlDbType.Int, (int)update.UpdateType));
            command.Parameters.Add(DalFactory.GetDbParameter("@updateId", SqlDbType.Int, update.UpdateId));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, update.ToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, update.LocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@timeUpdated", SqlDbType.DateTime, update.TimeUpdated));
        }

        private List<WcfPendingUpdate> Get(string query, int? toolId)
        {
            using (var command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                if (toolId.HasValue)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId.Value));
                }
                var updates = new List<WcfPendingUpdate>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        updates.Add(new WcfPendingUpdate
                        {
                            UpdateType = (PendingUpdateTypes)Convert.ToInt32(dr["UpdateType"]),
                            UpdateId = Convert.ToInt32(dr["UpdateID"]),
                            ToolId = Convert.ToInt32(dr["ToolID"]),
                            LocationId = Convert.ToInt32(dr["LocationID"]),
                            TimeUpdated = Convert.ToDateTime(dr["TimeUpdated"])
                        });
                    }
                }
                return updates;
            }
        }
    }
}
