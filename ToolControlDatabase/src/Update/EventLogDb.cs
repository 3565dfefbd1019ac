/*
 * Stores and reads event-log rows through one shared DbConnection, building the SQL with
 * DalFactory. Writes take three forms: AddEventLog inserts one row and reads back its new ID,
 * AddEventLogs fills pocket and parent-location fields and then bulk inserts without IDs, and Add
 * bulk inserts rows with the IDs they already carry. The deferred lookups change the event objects
 * in place, so they must run before the event's fields are copied into parameters or table rows.
 * Reads return raw WcfEventLog rows, or EventDisplay rows built from a join-heavy select whose
 * column positions match the DISPLAY_ constants and which is filtered either by location subtree
 * or by object. The remaining methods count events, delete them by ID or in date batches, and
 * check whether any work is pending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ToolControlDatabase.DisplayClasses;

using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// The mIsServiceDb flag decides which enrichment runs before an insert. The pocket (drawer and
    /// ROI) lookup runs only on a non-service database, and the process-ID lookup runs only on a
    /// service database.
    /// </summary>
    public class EventLogDb : IDbUpdaterBulk<WcfEventLog>
    {
        /// <summary>
        /// Every command uses this connection, and so do the getter and Db helper objects created
        /// here. Nothing in this class opens, closes or disposes it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Read by AddEventLog, AddEventLogs and HandleDeferredProcessLookup to choose which
        /// lookups run.
        /// </summary>
        private readonly bool mIsServiceDb;
        /// <summary>
        /// These are the positions of columns in the SELECT list that DisplaySelectQuery builds,
        /// and ExtractDisplayFromDataReader reads by them. Adding or reordering a column there
        /// means renumbering these. For example, the culture-specific action text is the 29th
        /// selected column, so DISPLAY_ACTION_STRING is 28.
        /// </summary>
        private const int DISPLAY_EVENT_ID = 0;
        private const int DISPLAY_EVENT_TIME = 1;
        private const int DISPLAY_ACTION_ID = 2;
        private const int DISPLAY_TOOL_ID = 3;
        private const int DISPLAY_PART_NUMBER = 4;
        private const int DISPLAY_PART_NAME = 5;
        private const int DISPLAY_DRAWER = 6;
        private const int DISPLAY_ROI_ID = 7;
        private const int DISPLAY_LOC_SOURCE_ID = 8;
        private const int DISPLAY_LOC_SOURCE_NAME = 9;
        private const int DISPLAY_LOC_DEST_ID = 10;
        private const int DISPLAY_LOC_DEST_NAME = 11;
        private const int DISPLAY_LOC_GEN_ID = 12;
        private const int DISPLAY_LOC_GEN_NAME = 13;
        private const int DISPLAY_WORK_ORDER = 14;
        private const int DISPLAY_PARENT_AFF_EMP_ID = 15;
        private const int DISPLAY_PARENT_SRC_LOC_ID = 16;
        private const int DISPLAY_PARENT_DST_LOC_ID = 17;
        private const int DISPLAY_EMPLOYEE_ID = 18;
        private const int DISPLAY_EMPLOYEE_NAME = 19;
        private const int DISPLAY_AFFECTED_ID = 20;
        private const int DISPLAY_AFFECTED_NAME = 21;
        private const int DISPLAY_GROUP_ID = 22;
        private const int DISPLAY_GROUP_NAME = 23;
        private const int DISPLAY_DATA_TYPE = 24;
        private const int DISPLAY_DATA_ID_WAS = 25;
        private const int DISPLAY_DATA_ID_IS = 26;
        private const int DISPLAY_DATA = 27;
        private const int DISPLAY_ACTION_STRING = 28;
        private const int DISPLAY_AFF_EMP_PARENT_NAME = 29;
        private const int DISPLAY_PARENT_SRC_LOC_NAME = 30;
        private const int DISPLAY_PARENT_DST_LOC_NAME = 31;
        private const int DISPLAY_PARENT_GRP_LOC_ID = 32;
        private const int DISPLAY_PARENT_GRP_LOC_NAME = 33;
        private const int DISPLAY_QUANTITY = 34;
        private const int DISPLAY_SESSIONID = 35;
        private const int DISPLAY_PROCESSID = 36;
        private const int DISPLAY_DEVICEID = 37;
        private const int DISPLAY_DATA_ID_STRING = 38;
        private const int DISPLAY_MASTER_TOOL_ID = 39;

        /// <summary>
        /// This is the longest work order written. GetValidWorkOrder cuts longer values to this
        /// many characters in both the single insert and the bulk insert.
        /// </summary>
        public const int WORK_ORDER_MAX_LENGTH = 50;

        /// <summary>
        /// Stores the connection and the flag only; no query runs until a method is called.
        /// </summary>
        public EventLogDb(DbConnection dbConnection, bool isServiceDb)
        {
            mDbConnection = dbConnection;
            mIsServiceDb = isServiceDb;
        }

        /// <summary>
        /// Inserts one event and writes the generated ID back into eventLog.ID. When the database
        /// is not the service one and the event needs a pocket lookup, the INSERT becomes INSERT
        /// ... SELECT over Tools. Drawer and RoiID then come from the tool's own pocket, or from
        /// its top parent tool's pocket when the tool's value is null. Otherwise the caller's
        /// Drawer and RoiID are inserted as given.
        /// </summary>
        public void AddEventLog(WcfEventLog eventLog)
        {
            // On this path the pocket lookup is done in SQL, whereas AddEventLogs does the same
            // lookup in C# through WcfPocketGetter.
            bool doToolLookup = (false == mIsServiceDb && true == eventLog.NeedsPocketLookup);
            // Both lookups modify eventLog before its fields are copied into parameters, so they
            // must stay above the parameter block. Passing null lets each one create its helper
            // only when it is needed.
            HandleDeferredParentLookups(eventLog, null);
            HandleDeferredProcessLookup(eventLog, null);
            // In the lookup form, WHERE t.ID = @toolID limits the SELECT to the tool's row, so if
            // no Tools row has that ID the SELECT yields nothing and no event is inserted. The
            // LEFT JOINs keep the row when the tool has no pocket or no parent, and Drawer or
            // RoiID stays NULL only when both sources are missing.
            using (DbCommand insert = DalFactory.GetDbCommand
            (@"
INSERT INTO EventLog
(
  EventTime,
  ActionID,
  ToolID,
  Drawer,
  RoiID,
  LocationSourceID,
  LocationDestID,
  LocationGenericID,
  WorkOrder,
  ParentAffEmpID,
  ParentSourceID,
  ParentDestID,
  ParentGroupID,
  GroupID,
  EmployeeID,
  AffectedEmployeeID,
  Quantity,
  DataType,
  DataIdWas,
  DataIdIs,
  Data,
  SessionID,
  ProcessID,
  DeviceID
)
" + DalFactory.OutputInsertedValue("ID") + @"
" + (doToolLookup ? " SELECT" : " VALUES (") + @"
  @eventTime,
  @actionID,
  @toolID,
  " + (doToolLookup ? "COALESCE(p.drawer, parentP.drawer), " : "@drawer, ") + @"
  " + (doToolLookup ? "COALESCE(p.RoiID, parentP.RoiID), " : "@roiID, ") + @"
  @locationSourceID,
  @locationDestID,
  @locationGenericID,
  @workOrder,
  @parentAffEmpID,
  @parentSourceID,
  @parentDestID,
  @parentGroupID,
  @groupID,
  @employeeID,
  @affectedEmployeeID,
  @quantity,
  @dataType,
  @dataIdWas,
  @dataIdIs,
  @data,
  @sessionID,
  @processID,
  @deviceID
  " + (doToolLookup ? @"
    FROM Tools t
    LEFT JOIN Pockets p ON p.ID = t.PocketID
    LEFT JOIN ToolsParentChild tpc ON tpc.ChildId = t.ID
    LEFT JOIN Tools parentT ON parentT.ID = tpc.TopParentId
    LEFT JOIN Pockets parentP ON parentP.ID = parentT.PocketID
    WHERE t.ID = @toolID
  " : ")")
    + @"
;
" + DalFactory.SELECT_LAST_INSERTED_ROW, mDbConnection))
            {
                // All parameters are bound in both SQL forms; in the lookup form @drawer and
                // @roiID are bound but the text does not use them. Nullable fields with no value
                // are sent as DBNull.Value.
                insert.Parameters.Add(DalFactory.GetDbParameter("@eventTime", SqlDbType.DateTime, eventLog.EventTime));
                insert.Parameters.Add(DalFactory.GetDbParameter("@actionID", SqlDbType.Int, (int)eventLog.Action));
                insert.Parameters.Add(DalFactory.GetDbParameter("@toolID", SqlDbType.Int, (object)eventLog.ToolId ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@drawer", SqlDbType.Int, (object)eventLog.Drawer ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@locationSourceID", SqlDbType.Int, (object)eventLog.LocationSourceID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@locationDestID", SqlDbType.Int, (object)eventLog.LocationDestID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@locationGenericID", SqlDbType.Int, (object)eventLog.LocationGenericID ?? DBNull.Value));
                // The work order is truncated to WORK_ORDER_MAX_LENGTH before binding. A null work
                // order stays null and is sent as DBNull.
                insert.Parameters.Add(DalFactory.GetDbParameter("@workOrder", SqlDbType.NVarChar, (object)GetValidWorkOrder(eventLog.WorkOrder) ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@parentAffEmpID", SqlDbType.Int, (object)eventLog.ParentAffEmpID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@parentSourceID", SqlDbType.Int, (object)eventLog.ParentSourceID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@parentDestID", SqlDbType.Int, (object)eventLog.ParentDestID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@parentGroupID", SqlDbType.Int, (object)eventLog.ParentGroupID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@groupID", SqlDbType.Int, (object)eventLog.GroupID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@employeeID", SqlDbType.Int, (object)eventLog.EmployeeId ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@affectedEmployeeID", SqlDbType.Int, (object)eventLog.AffectedEmployeeId ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@quantity", SqlDbType.Decimal, (object)eventLog.Quantity ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, eventLog.DataType));
                insert.Parameters.Add(DalFactory.GetDbParameter("@dataIDWas", SqlDbType.Int, (object)eventLog.DataIDWas ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@dataIDIs", SqlDbType.Int, (object)eventLog.DataIDIs ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@data", SqlDbType.NVarChar, (object)eventLog.Data ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@roiID", SqlDbType.Int, (object)eventLog.RoiID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@sessionID", SqlDbType.Int, (object)eventLog.SessionID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@processID", SqlDbType.Int, (object)eventLog.ProcessID ?? DBNull.Value));
                insert.Parameters.Add(DalFactory.GetDbParameter("@deviceID", SqlDbType.Int, (object)eventLog.DeviceID ?? DBNull.Value));
                // ExecuteScalar returns the first column of the first row the batched statement
                // yields, and that value is converted and stored as the event's new ID.
                eventLog.ID = Convert.ToInt32(insert.ExecuteScalar());
            }
        }

        /// <summary>
        /// Bulk path for events that have no IDs yet. On a non-service database, each event flagged
        /// NeedsPocketLookup takes Drawer and RoiID from its tool's pocket, falling back to the
        /// pocket found for the tool as a kit child. Parent locations are then filled, and the rows
        /// are bulk inserted without an ID column, so the database assigns the IDs and the events'
        /// ID properties are not updated. Process IDs are not looked up on this path.
        /// </summary>
        public void AddEventLogs(List<WcfEventLog> events)
        {
            if(false == mIsServiceDb)
            {
                var pocketGetter = new Getters.WcfPocketGetter(mDbConnection);

                // This query is lazy and is evaluated by the foreach below. Every flagged event
                // must have a ToolId, because .Value is read without a check and throws
                // InvalidOperationException when it is null.
                var eventsToResolve = events.Where(l => l.NeedsPocketLookup);

                foreach(var log in eventsToResolve)
                {
                    // The ?? tries the kit-child lookup only when the tool has no pocket of its
                    // own. This mirrors the COALESCE over the parent tool's pocket in AddEventLog.
                    var pocket = pocketGetter.GetByToolId(log.ToolId.Value) ?? pocketGetter.GetByKitChildToolId(log.ToolId.Value);

                    // When neither lookup found a pocket, the null-conditional access sets both
                    // Drawer and RoiID to null, replacing any values the caller had set.
                    log.Drawer = pocket?.Drawer;
                    log.RoiID = pocket?.ROIID;
                }
            }

            // Parent lookups run after the pocket lookups and before the events are copied into
            // the bulk table.
            HandleDeferredParentLookups(events);
            Add(events, false);
        }

        /// <summary>
        /// Applies the single-event parent lookup to each event, in list order.
        /// </summary>
        private void HandleDeferredParentLookups(List<WcfEventLog> events)
        {
            // This variable is passed by value, so each per-event call starts with null and
            // creates its own LocationTreeDb on first need. The assignment inside that call's
            // lambda does not reach this variable.
            LocationTreeDb treeDb = null;

            foreach(var log in events)
            {
                HandleDeferredParentLookups(log, treeDb);
            }
        }

        /// <summary>
        /// Fills missing parent fields on one event and leaves any field that is already set alone.
        /// Order matters: a missing LocationSourceID is first taken from the tool's HomeLocationID,
        /// so the source-parent step can then resolve that home location's parent. The
        /// affected-employee and group parents are the HomeLocationId of that employee or group.
        /// </summary>
        private void HandleDeferredParentLookups(WcfEventLog log, LocationTreeDb treeDb)
        {
            // Resolves a location's parent through LocationTreeDb, creating the helper on first
            // use. A -1 result is mapped to null; for example, child 12 whose lookup returns 3
            // gives 3, and a lookup returning -1 gives null.
            Func<int, int?> LocationParentLookup = (child) =>
            {
                if(treeDb == null)
                {
                    treeDb = new LocationTreeDb(mDbConnection);
                }
                int parent = treeDb.GetParentLocationLoggingForLocationId(child);
                return parent != -1 ? parent : (int?)null;
            };

            if(log.ToolId != null)
            {
                if(log.LocationSourceID == null)
                {
                    // Runs only when the event names a tool but has no source location. A new
                    // getter is created each time.
                    var tool = new Getters.WcfToolGetter(mDbConnection).GetByPrimaryKey(log.ToolId.Value);
                    log.LocationSourceID = tool.HomeLocationID;
                }
            }

            if(log.LocationSourceID != null)
            {
                if(log.ParentSourceID == null)
                {
                    // This also runs when LocationSourceID was filled from the tool just above.
                    log.ParentSourceID = LocationParentLookup(log.LocationSourceID.Value);
                }
            }

            if(log.LocationDestID != null)
            {
                if(log.ParentDestID == null)
                {
                    log.ParentDestID = LocationParentLookup(log.LocationDestID.Value);
                }
            }

            // Runs only when an affected employee is named and ParentAffEmpID is still empty.
            if(log.AffectedEmployeeId != null)
            {
                if(log.ParentAffEmpID == null)
                {
                    var emp = new Getters.WcfEmployeeGetter(mDbConnection).GetByPrimaryKey(log.AffectedEmployeeId.Value);
                    log.ParentAffEmpID = emp.HomeLocationId;
                }
            }

            if(log.GroupID != null)
            {
                if(log.ParentGroupID == null)
                {
                    var group = new Getters.WcfGroupGetter(mDbConnection).GetByPrimaryKey(log.GroupID.Value);
                    log.ParentGroupID = group.HomeLocationId;
                }
            }
        }

        /// <summary>
        /// Fills ProcessID only on a service database and only when the event has none. A tool
        /// event looks it up by tool ID and event time. Otherwise, a PersonalTool event uses
        /// DataIDIs, then DataIDWas, then -1 when both are null. Every other event keeps a null
        /// ProcessID, and GetDbClass creates the helper at most once per call.
        /// </summary>
        private void HandleDeferredProcessLookup(WcfEventLog log, ToolProcessHistoryDb tphDb)
        {
            Func<ToolProcessHistoryDb> GetDbClass = () =>
            {
                if(null == tphDb)
                {
                    tphDb = new ToolProcessHistoryDb(mDbConnection);
                }
                return tphDb;
            };
            if ((true == mIsServiceDb && log.ProcessID == null)
            ) {
                if(log.ToolId != null)
                {
                    log.ProcessID = GetDbClass().GetIdForToolEvent(log.ToolId.Value, log.EventTime);
                }
                else if(
                    log.DataType == EventLogDataTypes.PersonalTool
                )
                {
                    // For example, with DataIDIs null and DataIDWas 7, this looks up personal tool
                    // 7 at the event's EventTime.
                    log.ProcessID = GetDbClass().GetIdForPersonalToolEvent(log.DataIDIs ?? log.DataIDWas ?? -1, log.EventTime);
                }
            }
        }

        /// <summary>
        /// Bulk inserts events keeping their existing ID values, because the ID column is included.
        /// No lookups run on this path, so every field must already be filled.
        /// </summary>
        public void Add(List<WcfEventLog> events)
        {
            Add(events, true);
        }
        /// <summary>
        /// Builds an in-memory DataTable with EventLog column names and passes it to
        /// DalFactory.BulkInsert. When includeId is false there is no ID column, and the database
        /// assigns the IDs.
        /// </summary>
        private void Add(List<WcfEventLog> events, bool includeId)
        {
            using (DataTable dt = new DataTable())
            {
                if (includeId)
                {
                    // ID is added first so that the row arrays in the includeId branch line up
                    // with it.
                    dt.Columns.Add("ID", typeof(int));
                }
                // These columns must stay in the same order as the values in both row arrays
                // below, because Rows.Add assigns values by position. This order is independent of
                // the column list in AddEventLog's INSERT.
                dt.Columns.Add("EventTime", typeof(DateTime));
                dt.Columns.Add("ActionID", typeof(int));
                dt.Columns.Add("ToolID", typeof(int));
                dt.Columns.Add("Drawer", typeof(int));
                dt.Columns.Add("RoiID", typeof(int));
                dt.Columns.Add("LocationSourceID", typeof(int));
                dt.Columns.Add("LocationDestID", typeof(int));
                dt.Columns.Add("LocationGenericID", typeof(int));
                dt.Columns.Add("WorkOrder", typeof(string));
                dt.Columns.Add("ParentAffEmpID", typeof(int));
                dt.Columns.Add("ParentSourceID", typeof(int));
                dt.Columns.Add("ParentDestID", typeof(int));
                dt.Columns.Add("ParentGroupID", typeof(int));
                dt.Columns.Add("EmployeeID", typeof(int));
                dt.Columns.Add("AffectedEmployeeID", typeof(int));
                dt.Columns.Add("GroupID", typeof(int));
                dt.Columns.Add("Quantity", typeof(decimal));
                dt.Columns.Add("DataType", typeof(int));
                dt.Columns.Add("DataIdWas", typeof(int));
                dt.Columns.Add("DataIdIs", typeof(int));
                dt.Columns.Add("Data", typeof(string));
                dt.Columns.Add("SessionID", typeof(int));
                dt.Columns.Add("ProcessID", typeof(int));
                dt.Columns.Add("DeviceID", typeof(int));
                // Each event becomes one row; an empty list produces an empty table.
                for (int i = 0; i < events.Count; i++)
                {
                    if (includeId)
                    {
                        // Holds the same values as the else branch with events[i].ID prepended. A
                        // change to one array must be mirrored in the other.
                        dt.Rows.Add(new object[]
                        {
                            events[i].ID,
                            events[i].EventTime,
                            (int)events[i].Action,
                            events[i].ToolId,
                            events[i].Drawer,
                            events[i].RoiID,
                            events[i].LocationSourceID,
                            events[i].LocationDestID,
                            events[i].LocationGenericID,
                            GetValidWorkOrder(events[i].WorkOrder),
                            events[i].ParentAffEmpID,
                            events[i].ParentSourceID,
                            events[i].ParentDestID,
                            events[i].ParentGroupID,
                            events[i].EmployeeId,
                            events[i].AffectedEmployeeId,
                            events[i].GroupID,
                            events[i].Quantity,
                            events[i].DataType,
                            events[i].DataIDWas,
                            events[i].DataIDIs,
                            events[i].Data,
                            events[i].SessionID,
                            events[i].ProcessID,
                            events[i].DeviceID
                        });
                    }
                    else
                    {
                        dt.Rows.Add(new object[]
                        {
                            events[i].EventTime,
                            (int)events[i].Action,
                            events[i].ToolId,
                            events[i].Drawer,
                            events[i].RoiID,
                            events[i].LocationSourceID,
                            events[i].LocationDestID,
                            events[i].LocationGenericID,
                            GetValidWorkOrder(events[i].WorkOrder),
                            events[i].ParentAffEmpID,
                            events[i].ParentSourceID,
                            events[i].ParentDestID,
                            events[i].ParentGroupID,
                            events[i].EmployeeId,
                            events[i].AffectedEmployeeId,
                            events[i].GroupID,
                            events[i].Quantity,
                            events[i].DataType,
                            events[i].DataIDWas,
                            events[i].DataIDIs,
                            events[i].Data,
                            events[i].SessionID,
                            events[i].ProcessID,
                            events[i].DeviceID
                        });
                    }
                }
                // The whole table is sent to EventLog in one BulkInsert call.
                DalFactory.BulkInsert(mDbConnection, "EventLog", dt);
            }
        }

        /// <summary>
        /// Reads up to 100 whole EventLog rows. The query has no ORDER BY, so SQL does not fix
        /// which rows come back. Together with DeleteIdAndBelow, the rows read can later be removed
        /// by their highest ID.
        /// </summary>
        public List<WcfEventLog> GetNextBatch()
        {

            // If SelectTop returns null, the command text falls back to an empty string.
            using (DbCommand getNextFivehundo = DalFactory.GetDbCommand((DalFactory.SelectTop("* FROM EventLog", "100") ?? ""), mDbConnection))
            {
                using(DbDataReader reader = getNextFivehundo.ExecuteReader())
                {
                    List<WcfEventLog> events = new List<WcfEventLog>();
                    
                    while(reader.Read())
                    {
                        events.Add(ReadEventLogFromSqlDataReader(reader));
                    }

                    return events;
                }
            }
        }

        /// <summary>
        /// Counts all events, or only those strictly before maxDate when it is given. Without a
        /// date the parameter list stays empty and AddRange adds nothing. The scalar is cast
        /// directly to int, which matches COUNT's integer result.
        /// </summary>
        public int GetCount(DateTime? maxDate = null)
        {
            string where = string.Empty;
            List<DbParameter> parameters = new List<DbParameter>();

            if(maxDate != null)
            {
                where = "WHERE EventTime < @maxDate";
                parameters.Add(DalFactory.GetDbParameter("@maxDate", SqlDbType.DateTime, maxDate));
            }

            using (DbCommand getNextFivehundo = DalFactory.GetDbCommand("SELECT COUNT(ID) FROM EventLog " + where, mDbConnection))
            {
                getNextFivehundo.Parameters.AddRange(parameters.ToArray());
                
                return (int)getNextFivehundo.ExecuteScalar();
            }
        }

        /// <summary>
        /// Deletes every event whose ID is at most targetId in one statement. For example, 500
        /// removes the event with ID 500 and every lower ID.
        /// </summary>
        public void DeleteIdAndBelow(int targetId)
        {
            using (DbCommand deleteUpToTargetId = DalFactory.GetDbCommand(
                "DELETE FROM EventLog WHERE ID <= @targetId", mDbConnection))
            {
                deleteUpToTargetId.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, targetId));

                deleteUpToTargetId.ExecuteNonQuery();
            }
        }

        public int DeleteByMaxDate(DateTime maxDate, Action<int> updateCallback = null)
        {
            if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLServer)
            {
                throw new NotSupportedException("SQL ONLY!");
            }
            // The batch size is also interpolated into the SQL text, so the TOP size and the
            // loop's stop test always agree.
            var DELETE_BATCH_SIZE = 4000;

            using (DbCommand deleteUpToMaxDate = DalFactory.GetDbCommand(
                $@"
                DELETE TOP({DELETE_BATCH_SIZE}) FROM EventLog WHERE EventTime < @maxDate;
                SELECT @@ROWCOUNT
            ", mDbConnection))
            {
                deleteUpToMaxDate.Parameters.Add(
                    DalFactory.GetDbParameter("@maxDate", SqlDbType.DateTime, maxDate));

                var workToDo = true;
                var totalDeleted = 0;
                while (workToDo)
                {
                    // SELECT @@ROWCOUNT after the DELETE reports the rows this batch removed, and
                    // ExecuteScalar returns that count.
                    var deleted = (int)deleteUpToMaxDate.ExecuteScalar();

                    totalDeleted += deleted;

                    if (updateCallback != null)
                    {
                        // Reports the running total after every batch, including the final short
                        // one.
                        updateCallback(totalDeleted);
                    }

                    if (deleted < DELETE_BATCH_SIZE)
                    {
                        workToDo = false;
                    }
                }
                return totalDeleted;
            }
        }

        /// <summary>
        /// Checks three tables with a one-row select and combines the results as flags. Any
        /// EventLog or PendingUpdates row sets NonFileTransfer, and any FileTransferRequests row
        /// sets FileTransfer. When all three tables are empty, the zero value of the enum is
        /// returned.
        /// </summary>
        public DeviceDataToServicePendingValues IsAnyServiceUpdates()
        {
            DeviceDataToServicePendingValues result = (DeviceDataToServicePendingValues)0;
            using (DbCommand getEventLog = DalFactory.GetDbCommand(DalFactory.SelectTop("1 as A FROM EventLog", "1"), mDbConnection))
            {
                // ExecuteScalar gives null when the select returns no row, so a non-null result
                // means the table has at least one row.
                if (getEventLog.ExecuteScalar() != null)
                {
                    result |= DeviceDataToServicePendingValues.NonFileTransfer;
                }
            }
            using (DbCommand getPendingUpdates = DalFactory.GetDbCommand(DalFactory.SelectTop("1 as A FROM PendingUpdates", "1"), mDbConnection))
            {
                if (getPendingUpdates.ExecuteScalar() != null)
                {
                    result |= DeviceDataToServicePendingValues.NonFileTransfer;
                }
            }
            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop("1 as A FROM FileTransferRequests", "1"), mDbConnection))
            {
                if (command.ExecuteScalar() != null)
                {
                    result |= DeviceDataToServicePendingValues.FileTransfer;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns full events whose EventTime lies between start and end, with both ends
        /// inclusive, in whatever order the database returns them.
        /// </summary>
        public List<WcfEventLog> GetByTimeRange(DateTime start, DateTime end)
        {
            using (DbCommand dbCommand = DalFactory.GetDbCommand("SELECT * FROM EventLog WHERE EventTime >= @startTime AND EventTime <= @endTime", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, start));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, end));
                List<WcfEventLog> list = new List<WcfEventLog>();
                using (DbDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        list.Add(ReadEventLogFromSqlDataReader(dr));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Builds the display SELECT. The culture string is inserted twice as a column name: once
        /// for the action text in EventLogActions and once for the status text in CustomText. The
        /// two numeric placeholders are the MasterTools and LocationGenerics data-type values that
        /// gate the mt_mt and StatusTypes joins. Part number, description and master tool ID come
        /// from the event's tool when it has one, otherwise from the master tool named by DataIdIs
        /// or DataIdWas when DataType is MasterTools.
        /// </summary>
        private string DisplaySelectQuery(string culture)
        {
            return string.Format
                (@"SELECT
   evts.ID
  ,evts.EventTime
  ,evts.ActionID
  ,evts.ToolID
  ,COALESCE(mt.PartNumber, mt_mt.PartNumber) as PartNumber
  ,COALESCE(mt.Description, mt_mt.Description) as Description
  ,evts.Drawer
  ,evts.RoiID
  ,evts.LocationSourceID
  ,locSource.Name
  ,evts.LocationDestID
  ,locDest.Name
  ,evts.LocationGenericID
  ,locGen.Name
  ,evts.WorkOrder
  ,evts.ParentAffEmpID
  ,evts.ParentSourceID
  ,evts.ParentDestID
  ,evts.EmployeeID
  ,emp.DisplayName
  ,evts.AffectedEmployeeID
  ,affEmp.DisplayName
  ,evts.GroupID
  ,Groups.Name
  ,evts.DataType
  ,evts.DataIdWas
  ,evts.DataIdIs
  ,evts.Data
  ,ela.{0}
  ,locAffEmp.Name
  ,locParSrc.Name
  ,locParDst.Name
  ,evts.ParentGroupID
  ,locParGrp.Name
  ,evts.Quantity
  ,evts.SessionID
  ,evts.ProcessID
  ,evts.DeviceID
  ,st_ct.{1}
  ,COALESCE(mt.ID, mt_mt.ID) as MasterToolID
FROM EventLog evts
  LEFT JOIN EventLogActions ela ON ela.ActionID = evts.ActionID
  LEFT JOIN Tools ON Tools.ID = evts.ToolID
  LEFT JOIN MasterTools mt ON mt.ID = Tools.MasterToolID
  LEFT JOIN MasterTools mt_mt ON evts.DataType = {2} AND mt_mt.ID = COALESCE(evts.DataIdIs, evts.DataIdWas)
  LEFT JOIN Locations locSource ON locSource.ID = evts.LocationSourceID
  LEFT JOIN Locations locDest ON locDest.ID = evts.LocationDestID
  LEFT JOIN Locations locAffEmp ON locAffEmp.ID = evts.ParentAffEmpID
  LEFT JOIN Locations locParSrc ON locParSrc.ID = evts.ParentSourceID
  LEFT JOIN Locations locParDst ON locParDst.ID = evts.ParentDestID
  LEFT JOIN Locations locParGrp ON locParGrp.ID = evts.ParentGroupID
  LEFT JOIN LocationGenerics locGen ON locGen.ID = evts.LocationGenericID
  LEFT JOIN Employees emp ON emp.ID = evts.EmployeeID
  LEFT JOIN Employees affEmp ON affEmp.ID = evts.AffectedEmployeeID
  LEFT JOIN Groups ON Groups.ID = evts.GroupID
  LEFT JOIN StatusTypes st ON evts.DataType = {3} AND st.ID = evts.DataIdIs
  LEFT JOIN CustomText st_ct ON st_ct.ID = st.NameTextID",
              culture, culture, (int)EventLogDataTypes.MasterTools, (int)EventLogDataTypes.LocationGenerics);
        }

        /// <summary>
        /// Turns one row of the display query into an EventDisplay by column position, using the
        /// DISPLAY_ constants, so it only fits readers built on DisplaySelectQuery. Nullable ID and
        /// number columns become null when they hold DBNull.
        /// </summary>
        private EventDisplay ExtractDisplayFromDataReader(DbDataReader dr)
        {
            // The employee and affected-employee names are read only when the matching ID is
            // present. If an ID has no Employees row, the name becomes an empty string, because
            // Convert.ToString turns DBNull into an empty string.
            bool employeeIsPresent = !Convert.IsDBNull(dr[DISPLAY_EMPLOYEE_ID]);
	        bool affectedIsPresent = !Convert.IsDBNull(dr[DISPLAY_AFFECTED_ID]);
            // Index 0 is the DISPLAY_EVENT_ID position.
            int id = Convert.ToInt32(dr[0]);
	        DateTime evtTime = Convert.ToDateTime(dr[DISPLAY_EVENT_TIME]);
	        int action = Convert.ToInt32(dr[DISPLAY_ACTION_ID]);
	        string actionString = Convert.ToString(dr[DISPLAY_ACTION_STRING]);

	        int? drawer = Convert.IsDBNull(dr[DISPLAY_DRAWER])
	                          ? (int?) null
	                          : Convert.ToInt32(dr[DISPLAY_DRAWER]);
	        int? roiID = Convert.IsDBNull(dr[DISPLAY_ROI_ID])
	                          ? (int?) null
	                          : Convert.ToInt32(dr[DISPLAY_ROI_ID]);
	        int? toolID = Convert.IsDBNull(dr[DISPLAY_TOOL_ID])
	                          ? (int?) null
	                          : Convert.ToInt32(dr[DISPLAY_TOOL_ID]);
	        string pNumber = Convert.IsDBNull(dr[DISPLAY_PART_NUMBER])? null: Convert.ToString(dr[DISPLAY_PART_NUMBER]);
	        string desc = Convert.IsDBNull(dr[DISPLAY_PART_NAME]) ? null : Convert.ToString(dr[DISPLAY_PART_NAME]);
	        int? locSource = Convert.IsDBNull(dr[DISPLAY_LOC_SOURCE_ID])
	                             ? (int?) null
	                             : Convert.ToInt32(dr[DISPLAY_LOC_SOURCE_ID]);
	        string locSourceName = Convert.IsDBNull(dr[DISPLAY_LOC_SOURCE_NAME]) ? null : Convert.ToString(dr[DISPLAY_LOC_SOURCE_NAME]);
	        int? locDest = Convert.IsDBNull(dr[DISPLAY_LOC_DEST_ID])
	                           ? (int?) null
	                           : Convert.ToInt32(dr[DISPLAY_LOC_DEST_ID]);
	        string locDestName = Convert.IsDBNull(dr[DISPLAY_LOC_DEST_NAME]) ? null : Convert.ToString(dr[DISPLAY_LOC_DEST_NAME]);
	        int? genericId = Convert.IsDBNull(dr[DISPLAY_LOC_GEN_ID])
		        ? (int?) null
		        : Convert.ToInt32(dr[DISPLAY_LOC_GEN_ID]);
	        string genericName = Convert.IsDBNull(dr[DISPLAY_LOC_GEN_NAME]) ? null : Convert.ToString(dr[DISPLAY_LOC_GEN_NAME]);
	        string workOrder = Convert.IsDBNull(dr[DISPLAY_WORK_ORDER]) ? null : Convert.ToString(dr[DISPLAY_WORK_ORDER]);
	        int? empId = !employeeIsPresent
	                         ? (int?) null
	                         : Convert.ToInt32(dr[DISPLAY_EMPLOYEE_ID]);
	        string empName = employeeIsPresent ? Convert.ToString(dr[DISPLAY_EMPLOYEE_NAME]) : null;
	        int? affectedId = !affectedIsPresent
	                              ? (int?) null
	                              : Convert.ToInt32(dr[DISPLAY_AFFECTED_ID]);
	        string affectedName = affectedIsPresent ? Convert.ToString(dr[DISPLAY_AFFECTED_NAME]) : null;
	        int? groupId = Convert.IsDBNull(dr[DISPLAY_GROUP_ID])
	                           ? (int?) null
	                           : Convert.ToInt32(dr[DISPLAY_GROUP_ID]);
	        // Group and parent-location names skip the DBNull check, so a missing name becomes an
	        // empty string rather than null. This differs from the source, destination and generic
	        // location names above.
	        string groupName = Convert.ToString(dr[DISPLAY_GROUP_NAME]);
	        decimal? quantity = Convert.IsDBNull(dr[DISPLAY_QUANTITY])
		        ? (decimal?) null
		        : Convert.ToDecimal(dr[DISPLAY_QUANTITY]);
	        int data_type = Convert.ToInt32(dr[DISPLAY_DATA_TYPE]);
	        int? data_id_was = Convert.IsDBNull(dr[DISPLAY_DATA_ID_WAS])
	                               ? (int?) null
	                               : Convert.ToInt32(dr[DISPLAY_DATA_ID_WAS]);
	        int? data_id_is = Convert.IsDBNull(dr[DISPLAY_DATA_ID_IS])
	                              ? (int?) null
	                              : Convert.ToInt32(dr[DISPLAY_DATA_ID_IS]);
	        string data = Convert.IsDBNull(dr[DISPLAY_DATA]) ? null : Convert.ToString(dr[DISPLAY_DATA]);
	        int? affEmpParentId = Convert.IsDBNull(dr[DISPLAY_PARENT_AFF_EMP_ID])
	                                  ? (int?) null
	                                  : Convert.ToInt32(dr[DISPLAY_PARENT_AFF_EMP_ID]);
	        string affEmpParentName = Convert.ToString(dr[DISPLAY_AFF_EMP_PARENT_NAME]);
	        int? locParSrcId = Convert.IsDBNull(dr[DISPLAY_PARENT_SRC_LOC_ID])
	                               ? (int?) null
	                               : Convert.ToInt32(dr[DISPLAY_PARENT_SRC_LOC_ID]);
	        string locParSrcName = Convert.ToString(dr[DISPLAY_PARENT_SRC_LOC_NAME]);
	        int? locParDstId = Convert.IsDBNull(dr[DISPLAY_PARENT_DST_LOC_ID])
	                               ? (int?) null
	                               : Convert.ToInt32(dr[DISPLAY_PARENT_DST_LOC_ID]);
            string locParDstName = Convert.ToString(dr[DISPLAY_PARENT_DST_LOC_NAME]);
            int? locParGrpId = Convert.IsDBNull(dr[DISPLAY_PARENT_GRP_LOC_ID])
                ? (int?) null
                : Convert.ToInt32(dr[DISPLAY_PARENT_GRP_LOC_ID]);
            string locParGrpName = Convert.ToString(dr[DISPLAY_PARENT_GRP_LOC_NAME]);
            int? sessionID = Convert.IsDBNull(dr[DISPLAY_SESSIONID])
                ? (int?)null
                : Convert.ToInt32(dr[DISPLAY_SESSIONID]);
            int? processID = Convert.IsDBNull(dr[DISPLAY_PROCESSID])
	            ? (int?) null
	            : Convert.ToInt32(dr[DISPLAY_PROCESSID]);
            int? deviceID = Convert.IsDBNull(dr[DISPLAY_DEVICEID])
                ? (int?)null
                : Convert.ToInt32(dr[DISPLAY_DEVICEID]);
            // Status text from CustomText. It is present only for events whose DataType matches
            // the value that gates the StatusTypes join.
            string data_id_string = Convert.IsDBNull(dr[DISPLAY_DATA_ID_STRING])
                ? null
                : Convert.ToString(dr[DISPLAY_DATA_ID_STRING]);

            // Comes from the tool's master tool, or from the data ID when the event's data type is
            // MasterTools.
            int? masterToolID = Convert.IsDBNull(dr[DISPLAY_MASTER_TOOL_ID])
                ? (int?) null
                : Convert.ToInt32(dr[DISPLAY_MASTER_TOOL_ID]);
	        // The LogActions cast keeps an action number with no named member as its raw value.
	        // The argument order follows the EventDisplay constructor.
	        var evt = new EventDisplay(id, evtTime, (LogActions)action, actionString, drawer, roiID, toolID, pNumber,
	            desc, locSource, locSourceName, locDest, locDestName, genericId, genericName, workOrder,
	            empId, empName, affectedId, affectedName, groupId, groupName, quantity, data_type, data_id_was, data_id_is, data,
                affEmpParentId, affEmpParentName, locParSrcId, locParSrcName, locParDstId, locParDstName, locParGrpId, locParGrpName,
                sessionID, processID, deviceID, data_id_string, masterToolID);

            // return it
            return evt;
        }

        /// <summary>
        /// Location mode keeps events inside the open time window between startTime and endTime,
        /// with both ends exclusive. An event matches when any of six location columns (the four
        /// parent columns, the source or the destination) appears in LocationsClosure as a
        /// descendant of the request's ObjectID. Results are newest first, and the generic location
        /// is not part of the match.
        /// </summary>
        private DbCommand ConstructLocationFilteredCommand(string selectQuery, WcfDbEventStreamRequest request)
        {
            var whereText = @"
WHERE EXISTS
  (
  SELECT 1 FROM LocationsClosure tree
  WHERE
    tree.Ancestor = @targetLocID AND
    (
    tree.Descendant = evts.ParentAffEmpID OR
	tree.Descendant = evts.ParentSourceID OR
	tree.Descendant = evts.ParentDestID OR
    tree.Descendant = evts.ParentGroupID OR
    tree.Descendant = evts.LocationDestID OR 
    tree.Descendant = evts.LocationSourceID
    )
  )
  AND evts.EventTime > @startTime AND evts.EventTime < @endTime
ORDER BY evts.EventTime DESC";

            // The WHERE text is appended after the caller's select, so that select must expose the
            // event under the alias evts with these columns.
            var cmd = DalFactory.GetDbCommand(selectQuery + " " + whereText, mDbConnection);

            cmd.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, request.StartTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, request.EndTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@targetLocID", SqlDbType.Int, request.ObjectID));

            return cmd;
        }

        /// <summary>
        /// Forensics mode ORs object-specific tests with a generic test. The generic test matches
        /// when DataType equals the requested type and DataIdIs or DataIDWas equals the object ID.
        /// For Employees with ID 5, the filter is (EmployeeID = 5 OR AffectedEmployeeID = 5) OR
        /// (DataType = Employees AND either data ID = 5), inside the exclusive time window, newest
        /// first.
        /// </summary>
        private DbCommand ConstructObjectFilteredCommand(string selectQuery, WcfDbEventStreamRequest request)
        {
            string timeRestriction = "WHERE evts.EventTime > @startTime AND evts.EventTime < @endTime";
            string orderBy = "ORDER BY evts.EventTime DESC";
            // Stays empty for object types that have no specific test, leaving only the generic
            // data test.
            string typeCheck = string.Empty;
            bool hasActionRestriction = false;

            if (request.ObjectType == EventLogDataTypes.Employees)
            {
                typeCheck = "(evts.EmployeeID = @filterID OR evts.AffectedEmployeeID = @filterID) OR";
            }
            else if (request.ObjectType == EventLogDataTypes.Locations)
            {
                typeCheck = "(evts.LocationSourceID = @filterID OR evts.LocationDestID = @filterID) OR";
            }
            else if (request.ObjectType == EventLogDataTypes.Tools)
            {
                // For tools, when both a device location and a target action are given, events of
                // that action on that device match even without the tool ID. When Drawer is above
                // 0, they must also be in that drawer.
                if (request.DeviceLocationID != null && request.TargetAction != null)
                {
                    hasActionRestriction = true;
                    if (request.Drawer > 0)
                    {
                        typeCheck = "(evts.ToolID = @filterID OR (evts.ActionID = @targetAction AND evts.DeviceID = @deviceId AND evts.Drawer = @drawer)) OR";
                    }
                    else
                    {
                        typeCheck = "(evts.ToolID = @filterID OR (evts.ActionID = @targetAction AND evts.DeviceID = @deviceId)) OR";
                    }
                }
                else
                {
                    typeCheck = "(evts.ToolID = @filterID) OR";
                }
            }
            else if (request.ObjectType == EventLogDataTypes.Groups)
            {
                typeCheck = "(evts.GroupID = @filterID) OR";
            }
            else if (request.ObjectType == EventLogDataTypes.MasterTools)
            {
                typeCheck = "(mt.ID = @filterID) OR";
            }

            // Each specific test above ends with OR, and this test is always appended, which
            // completes the expression.
            typeCheck += " (evts.DataType = @objectType AND (evts.DataIdIs = @filterID OR evts.DataIDWas = @filterID))";

            // No format arguments are passed; any placeholders were already filled when the caller
            // built selectQuery.
            var cmd = DalFactory.GetDbCommand(string.Format(selectQuery + " " + timeRestriction + " AND (" + typeCheck + ") " + orderBy), mDbConnection);

            cmd.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, request.StartTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, request.EndTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@filterID", SqlDbType.Int, request.ObjectID));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@objectType", SqlDbType.Int, (int)request.ObjectType));
            // The action and device parameters are bound only when the text above refers to them.
            if (hasActionRestriction)
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetAction", SqlDbType.Int, (int)request.TargetAction));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@deviceId", SqlDbType.Int, request.DeviceLocationID));
            }
            // @drawer is bound whenever Drawer is above 0, whether or not the action test uses it.
            if (request.Drawer > 0)
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@drawer", SqlDbType.Int, request.Drawer));
            }
            return cmd;
        }

        /// <summary>
        /// Chooses the filter from request.IsForensicsMode: the object filter when it is set, the
        /// location-subtree filter otherwise.
        /// </summary>
        private DbCommand ConstructFilteredCommand(string selectQuery, WcfDbEventStreamRequest request)
        {
            if (request.IsForensicsMode)
            {
                return ConstructObjectFilteredCommand(selectQuery, request);
            }
            return ConstructLocationFilteredCommand(selectQuery, request);
        }

        /// <summary>
        /// Returns display rows for a request, newest first. The request's language picks the
        /// action and status text columns, ConstructFilteredCommand applies the filter, and
        /// ExtractDisplayFromDataReader maps each row.
        /// </summary>
        public List<EventDisplay> GetDisplayByEventStreamRequest (WcfDbEventStreamRequest request)
        {
            // ToCultureString supplies a column name that is spliced into the SELECT text, so it
            // must name a real column in both EventLogActions and CustomText.
            var culture = request.Language.ToCultureString();
	        var selectQuery = DisplaySelectQuery(culture);

	        using(var getting = ConstructFilteredCommand(selectQuery, request))
	        {
		        var list = new List<EventDisplay>();

		        using(DbDataReader dr = getting.ExecuteReader())
		        {
			        while(dr.Read())
			        {
				        list.Add(ExtractDisplayFromDataReader(dr));
			        }
		        }

		        return list;
	        }
        }

        /// <summary>
        /// Uses the same inclusive time range as the two-argument overload but keeps only rows
        /// whose ActionID is in actionFilter. The filtering happens in memory after every row in
        /// range is read, so a wide range reads all of its rows. An empty filter returns an empty
        /// list.
        /// </summary>
        public List<WcfEventLog> GetByTimeRange(DateTime start, DateTime end, int[] actionFilter)
        {
            using (DbCommand dbCommand = DalFactory.GetDbCommand("SELECT * FROM EventLog WHERE EventTime >= @startTime AND EventTime <= @endTime", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, start));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, end));
                var results = new List<WcfEventLog>();
                using (DbDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (actionFilter.Contains(Convert.ToInt32(dr["ActionID"])))
                        {
                            results.Add(ReadEventLogFromSqlDataReader(dr));
                        }
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Works like the filtered time-range overload but selects by ID from start to end
        /// inclusive. For example, 10 to 20 reads up to 11 rows and keeps those with a listed
        /// action.
        /// </summary>
        public List<WcfEventLog> GetByIdRange(int start, int end, int[] actionFilter)
        {
            using (DbCommand dbCommand = DalFactory.GetDbCommand("SELECT * FROM EventLog WHERE ID >= @start AND ID <= @end", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@start", SqlDbType.Int, start));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@end", SqlDbType.Int, end));
                var results = new List<WcfEventLog>();
                using (DbDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (actionFilter.Contains(Convert.ToInt32(dr["ActionID"])))
                        {
                            results.Add(ReadEventLogFromSqlDataReader(dr));
                        }
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Maps one EventLog row by column name, so it fits any reader whose row has every EventLog
        /// column, such as SELECT *. Each nullable column maps to null when it holds DBNull, and
        /// DataType and Action are cast from their stored integers.
        /// </summary>
        public static WcfEventLog ReadEventLogFromSqlDataReader(DbDataReader dr)
        {
            WcfEventLog result = new WcfEventLog
            {
                ID = Convert.ToInt32(dr["ID"]),
                EventTime = Convert.ToDateTime(dr["EventTime"]),
                Action = (LogActions)Convert.ToInt32(dr["ActionId"]),
                ToolId = Convert.IsDBNull(dr["ToolID"]) ? (int?)null : Convert.ToInt32(dr["ToolID"]),
                Drawer = Convert.IsDBNull(dr["Drawer"]) ? (int?)null : Convert.ToInt32(dr["Drawer"]),
                RoiID = Convert.IsDBNull(dr["RoiID"]) ? (int?)null : Convert.ToInt32(dr["RoiID"]),
                LocationSourceID = Convert.IsDBNull(dr["LocationSourceID"]) ? (int?)null : Convert.ToInt32(dr["LocationSourceID"]),
                LocationDestID = Convert.IsDBNull(dr["LocationDestID"]) ? (int?)null : Convert.ToInt32(dr["LocationDestID"]),
                LocationGenericID = Convert.IsDBNull(dr["LocationGenericID"]) ? (int?)null : Convert.ToInt32(dr["LocationGenericID"]),
                WorkOrder = Convert.IsDBNull(dr["WorkOrder"]) ? null : Convert.ToString(dr["WorkOrder"]),
                ParentAffEmpID = Convert.IsDBNull(dr["ParentAffEmpID"]) ? (int?)null : Convert.ToInt32(dr["ParentAffEmpID"]),
                ParentSourceID = Convert.IsDBNull(dr["ParentSourceID"]) ? (int?)null : Convert.ToInt32(dr["ParentSourceID"]),
                ParentDestID = Convert.IsDBNull(dr["ParentDestID"]) ? (int?)null : Convert.ToInt32(dr["ParentDestID"]),
                ParentGroupID = Convert.IsDBNull(dr["ParentGroupID"]) ? (int?)null : Convert.ToInt32(dr["ParentGroupID"]),
                EmployeeId = Convert.IsDBNull(dr["EmployeeId"]) ? (int?)null : Convert.ToInt32(dr["EmployeeId"]),
                AffectedEmployeeId = Convert.IsDBNull(dr["AffectedEmployeeId"]) ? (int?)null : Convert.ToInt32(dr["AffectedEmployeeId"]),
                GroupID = Convert.IsDBNull(dr["GroupID"]) ? (int?)null : Convert.ToInt32(dr["GroupID"]),
                Quantity = Convert.IsDBNull(dr["Quantity"]) ? (decimal?)null : Convert.ToDecimal(dr["Quantity"]),
                DataType = (EventLogDataTypes)Convert.ToInt32(dr["DataType"]),
                DataIDWas = Convert.IsDBNull(dr["DataIdWas"]) ? (int?)null : Convert.ToInt32(dr["DataIdWas"]),
                DataIDIs = Convert.IsDBNull(dr["DataIdIs"]) ? (int?)null : Convert.ToInt32(dr["DataIdIs"]),
                Data = Convert.IsDBNull(dr["Data"]) ? null : Convert.ToString(dr["Data"]),
                SessionID = Convert.IsDBNull(dr["SessionID"]) ? (int?)null : Convert.ToInt32(dr["SessionID"]),
                ProcessID = Convert.IsDBNull(dr["ProcessID"]) ? (int?)null : Convert.ToInt32(dr["ProcessID"]),
                DeviceID = Convert.IsDBNull(dr["DeviceID"]) ? (int?)null : Convert.ToInt32(dr["DeviceID"]),
            };
            return result;
        }

        /// <summary>
        /// Builds an EventDisplay for an event passed in rather than read from EventLog. The
        /// event's fields are bound as parameters into a one-row derived table aliased evts, and
        /// the display joins supply the names. The request filter is appended, so the result is
        /// null when the event falls outside it, for example when EventTime is outside the window
        /// between StartTime and EndTime. The action text comes from typeConverter and the current
        /// UI culture, not from EventLogActions.
        /// </summary>
        public EventDisplay ConvertWcfEventToDisplayEvent(WcfEventLog wcfEvent, WcfDbEventStreamRequest request, TypeConverter typeConverter)
        {
            // The two-letter language of the current UI culture, not the request's language,
            // selects the CustomText column.
            var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var selectQuery = string.Format
(@"SELECT
   COALESCE(mt.PartNumber, mt_mt.PartNumber) as PartNumber
  ,COALESCE(mt.Description, mt_mt.Description) as Description
  ,locSource.Name
  ,locDest.Name
  ,locGen.Name
  ,emp.DisplayName
  ,affEmp.DisplayName
  ,Groups.Name
  ,affEmpParentLoc.Name
  ,locSourceParent.Name
  ,locDestParent.Name
  ,locGroupParent.Name
  ,st_ct.{0} as Data_Id_String
  ,COALESCE(mt.ID, mt_mt.ID) as MasterToolID
FROM
  (SELECT 
      @eventTime AS EventTime
     ,@toolID AS ToolID
     ,@employeeID AS EmployeeID
     ,@affectedEmployeeID AS AffectedEmployeeID
     ,@locationSourceID AS LocationSourceID
     ,@locationDestID AS LocationDestID
     ,@locationGenericID AS LocationGenericID
     ,@groupID AS GroupID
     ,@ParentAffEmpID AS ParentAffEmpID
     ,@parentSourceID AS parentSourceID
     ,@parentDestID AS parentDestID
     ,@parentGroupID AS parentGroupID
     ,@DataType AS DataType
     ,@DataIdIs AS DataIdIs
     ,@DataIdWas AS DataIdWas) evts

  LEFT JOIN Tools ON Tools.ID = evts.ToolID
  LEFT JOIN MasterTools mt ON mt.ID = Tools.MasterToolID
  LEFT JOIN MasterTools mt_mt ON evts.DataType = {1} AND mt_mt.ID = COALESCE(evts.DataIdIs, evts.DataIdWas)
  LEFT JOIN Locations locSource ON locSource.ID = evts.LocationSourceID
  LEFT JOIN Locations locDest ON locDest.ID = evts.LocationDestID
  LEFT JOIN LocationGenerics locGen ON locGen.ID = evts.LocationGenericID
  LEFT JOIN Employees emp ON emp.ID = evts.EmployeeID
  LEFT JOIN Employees affEmp ON affEmp.ID = evts.AffectedEmployeeID
  LEFT JOIN Groups ON Groups.ID = evts.GroupID
  LEFT JOIN Locations affEmpParentLoc ON affEmpParentLoc.ID = evts.ParentAffEmpID
  LEFT JOIN Locations locSourceParent ON locSourceParent.ID = evts.parentSourceID
  LEFT JOIN Locations locDestParent ON locDestParent.ID = evts.parentDestID
  LEFT JOIN Locations locGroupParent ON locGroupParent.ID = evts.parentGroupID
  LEFT JOIN StatusTypes st ON evts.DataType = {2} AND st.ID = evts.DataIdIs
  LEFT JOIN CustomText st_ct ON st_ct.ID = st.NameTextID", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, (int)EventLogDataTypes.MasterTools, (int)EventLogDataTypes.LocationGenerics);
            
            // ConstructFilteredCommand adds the filter parameters; the event's own values are
            // added below.
            using(DbCommand getDisplayParts = ConstructFilteredCommand(selectQuery, request))
            {
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@eventTime", SqlDbType.DateTime, wcfEvent.EventTime));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@toolID", SqlDbType.Int, (object)wcfEvent.ToolId ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@employeeID", SqlDbType.Int, (object)wcfEvent.EmployeeId ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@affectedEmployeeID", SqlDbType.Int, (object)wcfEvent.AffectedEmployeeId ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@locationSourceID", SqlDbType.Int, (object)wcfEvent.LocationSourceID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@locationDestID", SqlDbType.Int, (object)wcfEvent.LocationDestID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@locationGenericID", SqlDbType.Int, (object)wcfEvent.LocationGenericID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@groupID", SqlDbType.Int, (object)wcfEvent.GroupID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@ParentAffEmpID", SqlDbType.Int, (object)wcfEvent.ParentAffEmpID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@parentSourceID", SqlDbType.Int, (object)wcfEvent.ParentSourceID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@parentDestID", SqlDbType.Int, (object)wcfEvent.ParentDestID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@parentGroupID", SqlDbType.Int, (object)wcfEvent.ParentGroupID ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, wcfEvent.DataType));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@dataIDIs", SqlDbType.Int, (object)wcfEvent.DataIDIs ?? DBNull.Value));
                getDisplayParts.Parameters.Add(DalFactory.GetDbParameter("@dataIDWas", SqlDbType.Int, (object)wcfEvent.DataIDWas ?? DBNull.Value));

                using (DbDataReader dr = getDisplayParts.ExecuteReader())
                {
                    // Values the caller already has are copied from wcfEvent. Only the name
                    // columns come from the reader, at this query's own positions 0 to 13.
                    if (dr.Read())
                    {
                        var id = wcfEvent.ID;
                        var evtTime = wcfEvent.EventTime;
                        var action = wcfEvent.Action;
                        var actionString = typeConverter.ConvertToString(null, CultureInfo.CurrentUICulture, wcfEvent.Action);
                        var drawer = wcfEvent.Drawer;
                        var roiId = wcfEvent.RoiID;
                        var toolId = wcfEvent.ToolId;
                        var pNumber = Convert.IsDBNull(dr[0]) ? null : Convert.ToString(dr[0]);
                        var desc = Convert.IsDBNull(dr[1]) ? null : Convert.ToString(dr[1]);
                        var locSource = wcfEvent.LocationSourceID;
                        var locSourceName = Convert.IsDBNull(dr[2]) ? null : Convert.ToString(dr[2]);
                        var locDest = wcfEvent.LocationDestID;
                        var locDestName = Convert.IsDBNull(dr[3]) ? null : Convert.ToString(dr[3]);
                        var genericId = wcfEvent.LocationGenericID;
                        var genericName = Convert.IsDBNull(dr[4]) ? null : Convert.ToString(dr[4]);
                        var workOrder = wcfEvent.WorkOrder;
                        var empId = wcfEvent.EmployeeId;
                        // As in the display reader, the employee and affected-employee names are
                        // read only when the matching ID is set.
                        var empName = wcfEvent.EmployeeId != null ? Convert.ToString(dr[5]) : null;
                        var affectedId = wcfEvent.AffectedEmployeeId;
                        var affectedName = wcfEvent.AffectedEmployeeId != null ? Convert.ToString(dr[6]) : null;
                        var groupId = wcfEvent.GroupID;
                        var groupName = Convert.IsDBNull(dr[7]) ? null : Convert.ToString(dr[7]);
                        var quantity = wcfEvent.Quantity;
                        var data_type = wcfEvent.DataType;
                        var data_id_was = wcfEvent.DataIDWas;
                        var data_id_is = wcfEvent.DataIDIs;
                        var data = wcfEvent.Data;
                        var affEmpParentId = wcfEvent.ParentAffEmpID;
                        var affEmpParentName = Convert.ToString(dr[8]);
                        var locParSrcId = wcfEvent.ParentSourceID;
                        var locParSrcName = Convert.ToString(dr[9]);
                        var locParDstId = wcfEvent.ParentDestID;
                        // The constant is used only for its value: 10 to 13 are the positions of
                        // the destination-parent name, the group-parent name, Data_Id_String and
                        // MasterToolID in this 14-column select.
                        var locParDstName = Convert.ToString(dr[DISPLAY_LOC_DEST_ID]);
                        var locParGrpId = wcfEvent.ParentGroupID;
                        var locParGrpName = Convert.ToString(dr[DISPLAY_LOC_DEST_NAME]);
                        var sessionID = wcfEvent.SessionID;
                        var processID = wcfEvent.ProcessID;
                        var deviceID = wcfEvent.DeviceID;
                        var data_id_string = Convert.IsDBNull(dr[DISPLAY_LOC_GEN_ID]) ? null : Convert.ToString(dr[DISPLAY_LOC_GEN_ID]);
                        var masterToolID = Convert.IsDBNull(dr[DISPLAY_LOC_GEN_NAME]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_LOC_GEN_NAME]);
                        return new EventDisplay(id, evtTime, action, actionString, drawer, roiId, toolId, pNumber, desc, locSource, locSourceName,
                            locDest, locDestName, genericId, genericName, workOrder, empId, empName, affectedId, affectedName, groupId, groupName,
                            quantity, (int)data_type, data_id_was, data_id_is, data,
                            affEmpParentId, affEmpParentName, locParSrcId, locParSrcName, locParDstId, locParDstName, locParGrpId, locParGrpName,
                            sessionID, processID, deviceID,  data_id_string, masterToolID);
                    }
                    // No row means the request filter excluded the event.
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Truncates a work order to WORK_ORDER_MAX_LENGTH characters. For null, the lifted
        /// comparison null &lt;= 50 is false and ?. skips Substring, so null is returned. A
        /// 60-character value returns its first 50 characters, and a 50-character value is returned
        /// unchanged.
        /// </summary>
        private string GetValidWorkOrder(string original)
        {
            if(original?.Length <= WORK_ORDER_MAX_LENGTH)
            {
                return original;
            }

            return original?.Substring(0, WORK_ORDER_MAX_LENGTH);
        }

        /// <summary>
        /// Returns true as soon as one EventLog row uses the ROI ID; only the first row is read.
        /// </summary>
        public bool HasReferenceToRoiID(int roiId)
        {
            using(DbCommand dbCommand = DalFactory.GetDbCommand("SELECT * FROM EventLog el WHERE el.ROIID = @roiID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@roiID", SqlDbType.Int, roiId));
                using(DbDataReader dbDataReader = dbCommand.ExecuteReader())
                {
                    if(dbDataReader.Read())
                    {
                        return true;
                    }

                    return false;
                }
            }
        }
    }
}
