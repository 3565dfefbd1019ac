/*
 * Keeps the AuditTypes_StatusTypes link table, which pairs an audit type ID (Id1) with a status
 * type ID (Id2). It offers single and bulk inserts, full and per-side reads, and two operations
 * that replace the whole set of links for one side. Each replace operation bulk-loads the wanted
 * IDs into a temp table. It then either runs one MERGE that inserts missing pairs, deletes pairs
 * no longer listed and records each change in a TempLog temp table, or, where MERGE is
 * unavailable, runs a plain INSERT followed by a DELETE. With logging on, the TempLog rows become
 * EventLog rows through one INSERT…SELECT whose OUTPUT is read back as the returned log items.
 * Both temp tables are dropped at the end, so one call must run on the same connection throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// The two constructors set the mode: a bare connection turns event logging off, while LogInfo
    /// supplies the connection, employee and timestamp written with each log entry.
    /// </summary>
    public class AuditTypesStatusTypesDb : IDbUpdater<WcfIdRelation>
        , IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True only after the connection-only constructor. It decides whether unknown audit type
        /// IDs are pruned before a status-type update and whether EventLog rows are written.
        /// </summary>
        private readonly bool mSuppressLogs;
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Left at the DateTime default when logging is suppressed. Only AddLoggingParameters reads
        /// it, and that runs only with logging on.
        /// </summary>
        private readonly DateTime mLogTime;

        public AuditTypesStatusTypesDb(DbConnection dbConnection)
        {
            this.mDbConnection = dbConnection;
            this.mSuppressLogs = true;
            this.mResponsibleEmployeeId = -1; // no employee
        }

        public AuditTypesStatusTypesDb(LogInfo logInformation)
        {
            this.mSuppressLogs = false;
            this.mDbConnection = logInformation.DbConnection;
            this.mResponsibleEmployeeId = logInformation.EmployeeId;
            this.mLogTime = logInformation.LogTime;
        }

        /// <summary>
        /// Inserts one pair, Id1 as the audit type and Id2 as the status type, with no existence
        /// check in this method.
        /// </summary>
        public void Add(WcfIdRelation auditTypeStatusType)
        {
            using (DbCommand cmd = DalFactory.GetDbCommand(
                    @"INSERT INTO AuditTypes_StatusTypes (AuditTypeID, StatusTypeID)
            VALUES (@auditTypeID, @statusTypeID)", this.mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeStatusType.Id1));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, auditTypeStatusType.Id2));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds an in-memory table whose column names match the target table and passes it to
        /// DalFactory.BulkInsert in one call; an empty list gives an empty table.
        /// </summary>
        public void Add(List<WcfIdRelation> auditTypeStatusTypes)
        {
            using (var table = new DataTable())
            {
                table.Columns.Add("AuditTypeID", typeof(int));
                table.Columns.Add("StatusTypeID", typeof(int));

                for (int i = 0; i < auditTypeStatusTypes.Count; i++)
                {
                    // Values go in the order the columns were added, so Id1 lands in AuditTypeID
                    // and Id2 in StatusTypeID.
                    table.Rows.Add(auditTypeStatusTypes[i].Id1, auditTypeStatusTypes[i].Id2);
                }

                DalFactory.BulkInsert(this.mDbConnection, "AuditTypes_StatusTypes", table);
            }
        }

        /// <summary>
        /// Makes auditTypeIds the complete set linked to statusTypeId and, when logging is on,
        /// returns one event log entry per inserted or deleted link; otherwise it returns an empty
        /// list. Example: with current links {1,2} and auditTypeIds {2,3}, MERGE inserts 3, deletes
        /// 1 and keeps 2, and TempLog receives ('INSERT',3) and ('DELETE',1). An empty array
        /// removes every link for that status type.
        /// </summary>
        public List<WcfEventLog> UpdateAuditTypesForStatusType(int statusTypeId, int[] auditTypeIds)
        {
            List<WcfEventLog> logItems;

            using (var table = new DataTable())
            {
                table.Columns.Add("AuditTypeID", typeof(int));

                for (int i = 0; i < auditTypeIds.Length; i++)
                {
                    table.Rows.Add(auditTypeIds[i]);
                }

                // Both temp tables are created before the bulk load, which needs an existing
                // target. TempLog is created on every path, so the closing DROP of both tables
                // finds it.
                using (var cmd = DalFactory.GetDbCommand(
                            DalFactory.CREATE_TEMP_TABLE
                            + @"TempAuditTypes
                (
                    AuditTypeID   int
                );
                " + DalFactory.CREATE_TEMP_TABLE
                            + @"TempLog
                (
                    Change       nvarchar(10),
                    AuditTypeID  int
                );", this.mDbConnection))
                {
                    cmd.ExecuteNonQuery();
                }

                // The name gets the same TEMP_TABLE_PREFIX that the closing DROP statement uses.
                DalFactory.BulkInsert(this.mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempAuditTypes", table);
            }

            // Only in no-logging mode, IDs with no row in AuditTypes are removed from the temp
            // list: the LEFT JOIN keeps unmatched temp rows with a NULL AuditTypes.ID, and those
            // are deleted, so such IDs never reach the link table.
            if (this.mSuppressLogs)
            {
                using (var cmd = DalFactory.GetDbCommand(
                        @"
                DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes WHERE AuditTypeID IN
                (SELECT temp.AuditTypeID FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes AS temp
                    LEFT JOIN AuditTypes ON temp.AuditTypeID = AuditTypes.ID WHERE AuditTypes.ID IS NULL)",
                        this.mDbConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            if (DalFactory.SupportsMerge)
            {
                int resultRecords;

                // The match is on (audit type, statusTypeId): listed IDs with no link are
                // inserted, and this status type's links missing from the list are deleted. Links
                // of other status types are untouched, because the NOT MATCHED BY SOURCE branch
                // also requires StatusTypeID = @statusTypeID. COALESCE picks the ID from INSERTED
                // for inserts and from DELETED for deletes.
                using (var cmd = DalFactory.GetDbCommand(
                    @"
                MERGE AuditTypes_StatusTypes AS atst
                USING
                (SELECT AuditTypeID FROM #TempAuditTypes) AS Source
                    ON (atst.AuditTypeID = Source.AuditTypeID AND atst.StatusTypeID = @statusTypeID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, StatusTypeID)
                    VALUES (Source.AuditTypeID, @statusTypeID)
                    WHEN NOT MATCHED BY SOURCE AND atst.StatusTypeID = @statusTypeID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.AuditTypeID, DELETED.AuditTypeID) AuditTypeID
                    INTO #TempLog;
            ", this.mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, statusTypeId));

                    // The affected-row count of the MERGE only sets the initial capacity of the
                    // log list.
                    resultRecords = cmd.ExecuteNonQuery();
                }

                if (!this.mSuppressLogs)
                {
                    // The status type's display name is fetched once and stored as the Data text
                    // of every log row, while DataIdIs holds each changed audit type ID.
                    WcfStatusType changedStatusType = new WcfStatusTypeGetter(this.mDbConnection).GetByPrimaryKey(statusTypeId);
                    string statusTypeName = changedStatusType.DisplayName;

                    logItems = new List<WcfEventLog>(resultRecords);

                    // Turns each TempLog row into an EventLog row, choosing the add or remove
                    // action from the MERGE $action text; the OUTPUT INSERTED.* rows are read back
                    // as the returned entries.
                    using (var cmd = DalFactory.GetDbCommand(
                            @"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        ParentSourceID,
                        EmployeeId,
                        DataType,
                        DataIdIs,
                        Data)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        CASE
                            WHEN temp.Change = 'INSERT' THEN @addActionId
                            ELSE @deleteActionId
                        END,
                        @parentSourceId,
                        @responsibleEmployeeId,
                        @dataType,
                        temp.AuditTypeId,
                        @statusTypeName
                    FROM #TempLog temp",
                        this.mDbConnection))
                    {
                        cmd.Parameters.Add(
                            DalFactory.GetDbParameter(
                                "@statusTypeName",
                                SqlDbType.NVarChar,
                                statusTypeName));

                        // Supplies @time, @responsibleEmployeeId, both action IDs, @dataType and
                        // @parentSourceId used by the SELECT.
                        this.AddLoggingParameters(cmd);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                logItems.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    // With logging suppressed the MERGE has still changed the links; only the
                    // returned list is empty.
                    logItems = new List<WcfEventLog>(0);
                }
            }
            else
            {
                if (!this.mSuppressLogs)
                {
                    throw new NotImplementedException();
                }

                logItems = new List<WcfEventLog>(0);

                // Without MERGE, this inserts listed audit types not yet linked to statusTypeId
                // and then deletes this status type's links whose audit type is not listed. No
                // change rows are collected, so the result stays empty.
                using (var cmd = DalFactory.GetDbCommand(
                        @"INSERT INTO AuditTypes_StatusTypes (AuditTypeID, StatusTypeID)
                        SELECT AuditTypeID, @statusTypeID FROM TempAuditTypes
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_StatusTypes
                            WHERE AuditTypes_StatusTypes.AuditTypeID = TempAuditTypes.AuditTypeID
                                AND AuditTypes_StatusTypes.StatusTypeID = @statusTypeID);

                    DELETE FROM AuditTypes_StatusTypes
                        WHERE StatusTypeID = @statusTypeID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempAuditTypes
                                WHERE AuditTypes_StatusTypes.AuditTypeID = TempAuditTypes.AuditTypeID
                                    AND AuditTypes_StatusTypes.StatusTypeID = @statusTypeID);",
                        this.mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, statusTypeId));

                    cmd.ExecuteNonQuery();
                }
            }

            // Drops both temp tables so a later call on the same connection can create them again.
            using (var cmd = DalFactory.GetDbCommand(
                "DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes;",
                this.mDbConnection))
            {
                cmd.ExecuteNonQuery();
            }

            return logItems;
        }

        /// <summary>
        /// Mirrors UpdateAuditTypesForStatusType with the sides swapped: statusTypeIds becomes the
        /// complete set linked to auditTypeID. No pruning of unknown IDs happens here in either
        /// mode. Example: with links {5,7} and statusTypeIds {7,9}, 9 is inserted and 5 deleted.
        /// </summary>
        public List<WcfEventLog> UpdateStatusTypesForAuditType(int auditTypeID, int[] statusTypeIds)
        {
            List<WcfEventLog> logItems;
            
            using (var table = new DataTable())
            {
                table.Columns.Add("StatusTypeID", typeof(int));

                for (int i = 0; i < statusTypeIds.Length; i++)
                {
                    table.Rows.Add(statusTypeIds[i]);
                }

                using (var cmd = DalFactory.GetDbCommand(
                            DalFactory.CREATE_TEMP_TABLE
                            + @"TempStatusTypes
                (
                    StatusTypeID   int
                );
                " + DalFactory.CREATE_TEMP_TABLE
                            + @"TempLog
                (
                    Change    nvarchar(10),
                    StatusTypeID   int
                );", this.mDbConnection))
                {
                    cmd.ExecuteNonQuery();
                }

                DalFactory.BulkInsert(this.mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempStatusTypes", table);
            }

            if (DalFactory.SupportsMerge)
            {
                int resultRecords;

                // The delete branch is limited to atst.AuditTypeID = @auditTypeID, so links of
                // other audit types survive even though the source omits them.
                using (var cmd = DalFactory.GetDbCommand(
                    @"MERGE AuditTypes_StatusTypes AS atst
                USING
                (SELECT StatusTypeID FROM #TempStatusTypes) AS Source
                    ON (atst.StatusTypeID = Source.StatusTypeID AND atst.AuditTypeID = @auditTypeID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, StatusTypeID)
                    VALUES (@auditTypeID, Source.StatusTypeID)
                    WHEN NOT MATCHED BY SOURCE AND atst.AuditTypeID = @auditTypeID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.StatusTypeID, DELETED.StatusTypeID) StatusTypeID
                    INTO #TempLog;", this.mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));

                    resultRecords = cmd.ExecuteNonQuery();
                }

                if (!this.mSuppressLogs)
                {
                    logItems = new List<WcfEventLog>(resultRecords);

                    // Each log row stores auditTypeID as DataIdIs and, as Data, the status type
                    // name from the CustomText column named by the current UI two-letter language
                    // code. The inner joins drop any change whose status type or text row is
                    // missing, so the list can be shorter than resultRecords.
                    using (var cmd = DalFactory.GetDbCommand(
                            @"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        ParentSourceID,
                        EmployeeId,
                        DataType,
                        DataIdIs,
                        Data)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        CASE
                            WHEN temp.Change = 'INSERT' THEN @addActionId
                            ELSE @deleteActionId
                        END,
                        @parentSourceId,
                        @responsibleEmployeeId,
                        @dataType,
                        @auditTypeID,
                        ct." + LanguageHelpers.GetCurrentUITwoLetterISOLanguageName_Safe()
                        + @"
                    FROM #TempLog temp
                    INNER JOIN StatusTypes st ON st.Id = temp.StatusTypeID
                    INNER JOIN CustomText ct ON st.NameTextID = ct.ID",
                        this.mDbConnection))
                    {
                        cmd.Parameters.Add(
                            DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));

                        this.AddLoggingParameters(cmd);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                logItems.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    // The MERGE has already applied the changes; only the log list is empty.
                    logItems = new List<WcfEventLog>(0);
                }
            }
            else
            {
                if (!this.mSuppressLogs)
                {
                    throw new NotImplementedException();
                }

                logItems = new List<WcfEventLog>(0);

                // Fallback without MERGE, in the same insert-then-delete order with the two ID
                // columns in swapped roles; it returns an empty list.
                using (var cmd = DalFactory.GetDbCommand(
                        @"INSERT INTO AuditTypes_StatusTypes (AuditTypeID, StatusTypeID)
                        SELECT @auditTypeID, StatusTypeID FROM TempStatusTypes
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_StatusTypes
                            WHERE AuditTypes_StatusTypes.StatusTypeID = TempStatusTypes.StatusTypeID
                                AND AuditTypes_StatusTypes.AuditTypeID = @auditTypeID);

                    DELETE FROM AuditTypes_StatusTypes
                        WHERE AuditTypeID = @auditTypeID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempStatusTypes
                                WHERE AuditTypes_StatusTypes.StatusTypeID = TempStatusTypes.StatusTypeID
                                    AND AuditTypes_StatusTypes.AuditTypeID = @auditTypeID);",
                        this.mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));

                    cmd.ExecuteNonQuery();
                }
            }

            using (var cmd = DalFactory.GetDbCommand(
                "DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempStatusTypes;",
                this.mDbConnection))
            {
                cmd.ExecuteNonQuery();
            }

            return logItems;
        }

        /// <summary>
        /// Reads every pair, with column 0 as Id1 and column 1 as Id2; Convert.ToInt32 accepts
        /// whichever numeric type the reader yields.
        /// </summary>
        public List<WcfIdRelation> GetListOfAll()
        {
            using (DbCommand cmd =
                DalFactory.GetDbCommand(
                    "SELECT AuditTypeID, StatusTypeID FROM AuditTypes_StatusTypes", this.mDbConnection))
            {
                var result = new List<WcfIdRelation>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new WcfIdRelation
                        {
                            Id1 = Convert.ToInt32(reader[0]),
                            Id2 = Convert.ToInt32(reader[1])
                        });
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the status type IDs linked to auditTypeID in reader order; an ID with no links
        /// gives an empty list.
        /// </summary>
        public List<int> GetStatusTypesForAuditType(int auditTypeID)
        {
            using (DbCommand cmd = DalFactory.GetDbCommand(
                @"SELECT StatusTypeID FROM AuditTypes_StatusTypes WHERE AuditTypeID = @auditTypeID", this.mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));
                var result = new List<int>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(Convert.ToInt32(reader[0]));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the audit type IDs linked to statusTypeId; an ID with no links gives an empty
        /// list.
        /// </summary>
        public List<int> GetAuditTypesForStatusType(int statusTypeId)
        {
            using (DbCommand cmd = DalFactory.GetDbCommand(
                @"SELECT AuditTypeID FROM AuditTypes_StatusTypes WHERE StatusTypeID = @statusTypeID", this.mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, statusTypeId));
                var result = new List<int>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(Convert.ToInt32(reader[0]));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Adds the parameters shared by both EventLog inserts: the timestamp and employee from the
        /// constructor, the add and remove action IDs, the audit-type data type and the root
        /// location as parent source. It is reached only after the LogInfo constructor, since both
        /// callers check mSuppressLogs first.
        /// </summary>
        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, this.mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId", SqlDbType.Int, this.mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, (int)LogActions.AddedToConfiguredAuditTypes));
            command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, (int)LogActions.RemovedFromConfiguredAuditTypes));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)EventLogDataTypes.AuditType));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
            command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, (int)EventLog.ROOT_LOCATION_ID));
        }
    }
}
