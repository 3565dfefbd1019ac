/*
 * Reads and writes per-drawer training and bad-scan records in the DrawerData table over one
 * shared DbConnection, which every method uses for the commands it builds through DalFactory.
 * Single inserts and updates bind their values through one parameter helper, while the list
 * overload of Add fills a DataTable and bulk-inserts it. UpdateTrainingDates loads a drawer's
 * record, or creates one if none exists, then marks the selected trainings completed and writes it
 * back. It can also record a pending update for a device location. RefreshDrawerStates runs one
 * aggregate query over tools, pockets, statuses and issued tools and copies the resulting flags
 * onto display objects supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    public class DrawerDataDb : IDbUpdaterBulk<WcfDrawerData>
    {
        /// <summary>
        /// Connection supplied by the caller; every command and the pending-update writer in this
        /// class run on it, and this class never opens, closes or disposes it.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public DrawerDataDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfDrawerData drawerData)
        {
            // Inserts one row; DrawerNumber is supplied by the caller rather than generated, so
            // inserting a number that already exists depends on how the table is keyed.
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO DrawerData
            (
                DrawerNumber,
                ValidCameraTraining,
                CameraTrainingDateTime,
                ValidSignatureTraining,
                FullSignatureTrainingDateTime,
                HasIndividualSignatureTraining,
                IndividualSignatureTrainingDateTime,
                BadScan,
                BadScanDateTime
            )
            VALUES
            (
                @drawerNumber,
                @validCameraTraining,
                @cameraTrainingDateTime,
                @validSignatureTraining,
                @fullSignatureTrainingDateTime,
                @hasIndividualSignatureTraining,
                @individualSignatureTrainingDateTime,
                @badScan,
                @badScanDateTime
            )", mDbConnection))
            {
                // The placeholder names in the SQL above must match those bound in AddParameters,
                // which this method shares with Update.
                AddParameters(command, drawerData);
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfDrawerData> items)
        {
            // Bulk path: rows go through DalFactory.BulkInsert rather than through parameterized
            // INSERT commands, so AddParameters plays no part here.
            using (var table = new DataTable())
            {
                // Setup the table, defining the columns inserted
                table.Columns.Add("DrawerNumber", typeof(int));
                // Column names and types must match the DrawerData columns, and the order here
                // must match the order of the values in Rows.Add below.
                table.Columns.Add("ValidCameraTraining", typeof(bool));
                table.Columns.Add("CameraTrainingDateTime", typeof(DateTime));
                table.Columns.Add("ValidSignatureTraining", typeof(bool));
                table.Columns.Add("FullSignatureTrainingDateTime", typeof(DateTime));
                table.Columns.Add("HasIndividualSignatureTraining", typeof(bool));
                table.Columns.Add("IndividualSignatureTrainingDateTime", typeof(DateTime));
                table.Columns.Add("BadScan", typeof(bool));
                table.Columns.Add("BadScanDateTime", typeof(DateTime));

                for (var i = 0; i < items.Count; i++)
                {
                    // Values are passed by position, so each one lands in the column added at the
                    // same index above.
                    table.Rows.Add(items[i].DrawerNumber, items[i].ValidCameraTraining, items[i].CameraTrainingDateTime, items[i].ValidSignatureTraining, items[i].FullSignatureTrainingDateTime, items[i].HasIndividualSignatureTraining, items[i].IndividualSignatureTrainingDateTime, items[i].BadScan, items[i].BadScanDateTime);
                }

                // An empty list still reaches BulkInsert, with a table that has columns but no
                // rows.
                DalFactory.BulkInsert(mDbConnection, "DrawerData", table);
            }
        }

        public void UpdateWithPendingUpdate(WcfDrawerData drawerData, int deviceLocationId)
        {
            // The row is written before the pending-update record is created, so the pending
            // update never refers to a change that has not yet been attempted.
            Update(drawerData);
            CreatePendingUpdate(drawerData,deviceLocationId);
        }

        /// <summary>
        /// Builds a pending-update record keyed by drawer number and stamped with the current UTC
        /// time, then hands it to PendingUpdateDb on the same connection.
        /// </summary>
        private void CreatePendingUpdate(WcfDrawerData drawerData, int deviceLocationId)
        {
            var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
            var pendingUpdate = new WcfPendingUpdate
            {
                UpdateType = PendingUpdateTypes.DrawerData,
                UpdateId = drawerData.DrawerNumber,
                TimeUpdated = DateTime.UtcNow,
                LocationId = deviceLocationId
            };
            pendingUpdateDb.UpdateForDevice(pendingUpdate);
        }

        public void Update(WcfDrawerData drawerData)
        {
            // Overwrites every training and bad-scan column and matches the row by DrawerNumber;
            // if no row has that number, nothing changes and the affected-row count is ignored.
            using (var command = DalFactory.GetDbCommand(@"UPDATE DrawerData
            SET
                ValidCameraTraining = @validCameraTraining,
                CameraTrainingDateTime = @cameraTrainingDateTime,
                ValidSignatureTraining = @validSignatureTraining,
                FullSignatureTrainingDateTime = @fullSignatureTrainingDateTime,
                HasIndividualSignatureTraining = @hasIndividualSignatureTraining,
                IndividualSignatureTrainingDateTime = @individualSignatureTrainingDateTime,
                BadScan = @badScan,
                BadScanDateTime = @badScanDateTime
            WHERE DrawerNumber = @drawerNumber", mDbConnection))
            {

                // AddParameters also binds @drawerNumber, which this statement uses only in its
                // WHERE clause.
                AddParameters(command, drawerData);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds all nine DrawerData values for both the INSERT and the UPDATE; bool properties are
        /// sent as Bit and dates as DateTime.
        /// </summary>
        private void AddParameters(DbCommand command, WcfDrawerData drawerData)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerData.DrawerNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@validCameraTraining", SqlDbType.Bit, drawerData.ValidCameraTraining));
            command.Parameters.Add(DalFactory.GetDbParameter("@cameraTrainingDateTime", SqlDbType.DateTime, drawerData.CameraTrainingDateTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@validSignatureTraining", SqlDbType.Bit, drawerData.ValidSignatureTraining));
            command.Parameters.Add(DalFactory.GetDbParameter("@fullSignatureTrainingDateTime", SqlDbType.DateTime, drawerData.FullSignatureTrainingDateTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@hasIndividualSignatureTraining", SqlDbType.Bit, drawerData.HasIndividualSignatureTraining));
            command.Parameters.Add(DalFactory.GetDbParameter("@individualSignatureTrainingDateTime", SqlDbType.DateTime, drawerData.IndividualSignatureTrainingDateTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@badScan", SqlDbType.Bit, drawerData.BadScan));
            command.Parameters.Add(DalFactory.GetDbParameter("@badScanDateTime", SqlDbType.DateTime, drawerData.BadScanDateTime));
        }
        
        /// <summary>
        /// Returns the record for one drawer, or null when no row matches; if several rows matched,
        /// only the first read would be used.
        /// </summary>
        public WcfDrawerData GetByDrawerNumber(int drawerNumber)
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM DrawerData WHERE DrawerNumber = @drawerNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber));

                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return ExtractFromDataReader(dr);
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Marks the chosen trainings completed on a drawer's record and saves it, inserting a new
        /// record when the drawer has none; if pendingUpdateDeviceId has a value, it then records a
        /// pending update for that location.
        /// </summary>
        public void UpdateTrainingDates(int drawerNumber, bool updateCameraTraining, bool updateFullSignatureTraining, bool updateIndividualSignatureTraining, int? pendingUpdateDeviceId)
        {
            var existingTraining = GetByDrawerNumber(drawerNumber);
            // Whether a row already exists decides between INSERT and UPDATE, because Update
            // silently does nothing for a drawer number with no row.
            if (existingTraining == null)
            {
                // no existing training record exists, create a new one, update and insert it
                existingTraining = new WcfDrawerData(drawerNumber);

                // update
                UpdateExisting();

                // insert
                Add(existingTraining);
            }
            else
            {
                // update
                UpdateExisting();

                // commit update to db
                Update(existingTraining);
            }

            // The pending update is created after either branch, so it covers both a new record
            // and a changed one.
            if (pendingUpdateDeviceId.HasValue)
            {
                CreatePendingUpdate(existingTraining,pendingUpdateDeviceId.Value);
            }

            // Local function that reads the existingTraining variable when it runs, so it changes
            // whichever object that variable holds, including the new record created in the null
            // branch.
            void UpdateExisting()
            {
                if (updateCameraTraining)
                {
                    existingTraining.CameraTrainingCompleted();
                }

                if (updateFullSignatureTraining)
                {
                    existingTraining.FullSignatureTrainingCompleted();
                }

                if (updateIndividualSignatureTraining)
                {
                    existingTraining.IndividualSignatureTrainingCompleted();
                }
            }
        }

        /// <summary>
        /// For each drawer row returned, sets flags on the matching DrawerStateDisplay whose Id
        /// equals the drawer number; the flags cover the drawer as a whole and also the tools
        /// linked to employeeId. Drawers with no matching display object are skipped, and display
        /// objects with no row are left untouched.
        /// </summary>
        public void RefreshDrawerStates(IEnumerable<DrawerStateDisplay> drawerStates, int employeeId)
        {
            // The inner query computes 0/1 flags per active tool, grouped by t.ID, and the outer
            // query ORs them per drawer through SUM > 0; for example, if drawer 3 has tool A
            // issued with no hiding status and tool B not issued, A yields issued = 1 and B yields
            // 0, so drawer 3 gets issued = 1. A drawer with no tools gets NULL sums from the LEFT
            // JOIN, and every flag falls to 0.
            using (var command = DalFactory.GetDbCommand(@"
SELECT 
    dd.DrawerNumber,
    dd.ValidSignatureTraining,
    case when SUM(toolState.issuedMgdOut) > 0 then 1 else 0 end as issuedMgdOut,
    case when SUM(toolState.alerted) > 0 then 1 else 0 end as alerted,
    case when SUM(toolState.issued) > 0 then 1 else 0 end as issued,
    case when SUM(toolState.issuedToEmpMgdOut) > 0 then 1 else 0 end as issuedToEmpMgdOut,
    case when SUM(toolState.issuedToEmpAlerted) > 0 then 1 else 0 end as issuedToEmpAlerted,
    case when SUM(toolState.issuedToEmp) > 0  then 1 else 0 end as issuedToEmp,
    case when SUM(toolState.undefined) > 0 then 1 else 0 end as undefined,
    case when SUM(toolState.undefinedToEmp) > 0  then 1 else 0 end as undefinedToEmp
FROM DrawerData dd
LEFT JOIN (
    SELECT
        p.Drawer as dwr,
        case when SUM(st.HideIssuedTool) > 0 AND SUM(it.ToolID) > 0 then 1 else 0 end as issuedMgdOut, 
        case when COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(st.GenerateAlert) > 0 then 1 else 0 end as alerted,
	    case when COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(it.ToolID) > 0 then 1 else 0 end as issued,
        case when COALESCE(SUM(it2.ToolID), 0)  > 0 AND SUM(st.HideIssuedTool) > 0 then 1 else 0 end as issuedToEmpMgdOut, 
        case when COALESCE(SUM(it2.ToolID), 0)  > 0 AND COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(st.GenerateAlert) > 0 then 1 else 0 end as issuedToEmpAlerted,
	    case when COALESCE(SUM(it2.ToolID), 0)  > 0 AND COALESCE(SUM(st.HideIssuedTool), 0) == 0 then 1 else 0 end as issuedToEmp,
        case when COALESCE(SUM(st.HideIssuedTool), 0) == 0 AND SUM(st.UndefinedState) > 0 then 1 else 0 end as undefined,
        case when COALESCE(SUM(st2.HideIssuedTool), 0) == 0 AND SUM(st2.UndefinedState) > 0 then 1 else 0 end as undefinedToEmp
   FROM Tools t
   INNER JOIN Pockets p ON p.Id = t.PocketId
   LEFT JOIN ToolStatus ts ON ts.ToolID = t.ID
   LEFT JOIN StatusTypes st ON st.ID = ts.StatusID
   LEFT JOIN IssuedTools it ON it.ToolID = t.ID
   LEFT JOIN IssuedTools it2 ON it2.ToolID = t.ID AND it2.EmployeeId = @employeeId
   LEFT JOIN ToolStatus ts2 ON ts2.ToolID = t.ID AND ts2.EmployeeId = @employeeId
   LEFT JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE t.Deactivated = 0
   GROUP BY t.ID
   ) as toolState ON dd.DrawerNumber = toolState.dwr 
GROUP BY dd.DrawerNumber
", mDbConnection))
            {
                // The same @employeeId value filters both the it2 issued-tool join and the ts2
                // status join in the inner query.
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Columns are read by position, so the order here must match the SELECT
                        // list: drawer number, ValidSignatureTraining, then the eight flags.
                        var drawerNumber = Convert.ToInt32(dr[0]);
                        var existingState = drawerStates.FirstOrDefault(s => s.Id == drawerNumber);
                        if (existingState != null)
                        {
                            existingState.IsTrained = Convert.ToBoolean(dr[1]);
                            existingState.HasIssuedToolsManagedOutOfBox = Convert.ToBoolean(dr[2]);
                            existingState.HasAlertedTool = Convert.ToBoolean(dr[3]);
                            existingState.HasIssuedTools = Convert.ToBoolean(dr[4]);
                            existingState.EmployeeHasIssuedToolsManagedOutOfBox = Convert.ToBoolean(dr[5]);
                            existingState.EmployeeHasAlertedTool = Convert.ToBoolean(dr[6]);
                            existingState.EmployeeHasIssuedTools = Convert.ToBoolean(dr[7]);
                            existingState.HasNeedsVerifyOrConfirmTools = Convert.ToBoolean(dr[8]);
                            existingState.EmployeeHasNeedsVerifyOrConfirmTools = Convert.ToBoolean(dr[9]);
                            // Set from the argument rather than from the query; for example, an
                            // employeeId of -1 gives false, while 0 or more gives true.
                            existingState.EmployeeIsValid = employeeId >= 0;
                        }
                    }
                }
            }
        }

        public List<WcfDrawerData> GetListOfAll()
        {
            // Ordering by DrawerNumber gives callers the drawers in ascending number order; the
            // result is an empty list when the table has no rows.
            using (var command = DalFactory.GetDbCommand("SELECT * FROM DrawerData ORDER BY DrawerNumber", mDbConnection))
            {
                using (var dr = command.ExecuteReader())
                {
                    var drawers = new List<WcfDrawerData>();

                    while (dr.Read())
                    {
                        drawers.Add(ExtractFromDataReader(dr));
                    }

                    return drawers;
                }
            }
        }

        /// <summary>
        /// Reads columns by name, so the column order returned by SELECT * does not matter, but
        /// each named column must be present in the result.
        /// </summary>
        private static WcfDrawerData ExtractFromDataReader(DbDataReader dr)
        {
            var drawerData = new WcfDrawerData
            {
                DrawerNumber = Convert.ToInt32(dr["DrawerNumber"]),
                ValidCameraTraining = Convert.ToBoolean(dr["ValidCameraTraining"]),
                CameraTrainingDateTime = Convert.ToDateTime(dr["CameraTrainingDateTime"]),
                ValidSignatureTraining = Convert.ToBoolean(dr["ValidSignatureTraining"]),
                FullSignatureTrainingDateTime = Convert.ToDateTime(dr["FullSignatureTrainingDateTime"]),
                HasIndividualSignatureTraining = Convert.ToBoolean(dr["HasIndividualSignatureTraining"]),
                IndividualSignatureTrainingDateTime = Convert.ToDateTime(dr["IndividualSignatureTrainingDateTime"]),
                BadScan = Convert.ToBoolean(dr["BadScan"]),
                BadScanDateTime = Convert.ToDateTime(dr["BadScanDateTime"])
            };
            return drawerData;
        }
    }
}
