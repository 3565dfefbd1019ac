/*
 * Reads and rewrites the rows of Groups_Locations_Profiles, each of which assigns a profile to one
 * group at one location, and builds profile-picker display lists from those rows. Both Update
 * methods follow one sequence: they fill a DataTable, bulk-copy it into a temp table, reconcile
 * the live table against it, optionally turn the captured changes into EventLog rows, and then
 * drop the temp tables. The reconcile step uses MERGE where the database supports it and separate
 * UPDATE, INSERT and DELETE statements otherwise. The constructor that was used decides whether
 * event logs are written. Each picker method runs one UNION ALL query and folds consecutive rows
 * for the same location or group into a single picker object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Implements the single-row and bulk updater interfaces for WcfProfileToLocation. Every
    /// command runs on the connection given at construction, and no method here opens, closes or
    /// disposes that connection.
    /// </summary>
    public class GroupsLocationsProfilesDb : IDbUpdater<WcfProfileToLocation>, IDbUpdaterBulk<WcfProfileToLocation>
    {
        /// <summary>
        /// Shared by every command and bulk copy. The MERGE statements name #-prefixed temp tables,
        /// which SQL Server scopes to a session, so all steps of one update must run on this same
        /// connection.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Set by the constructor and never changed afterwards. It decides whether the Update
        /// methods write EventLog rows, whether unknown group ids are pruned before the location
        /// merge, and whether the non-MERGE path may run at all.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Written into EventLog.EmployeeId. It is -1 only when logging is suppressed, and in that
        /// case every read of it sits behind a !mSuppressLogs check, so the value is never used.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;


        /// <summary>
        /// Builds a non-logging updater. Its Update methods return empty log lists, drop unknown
        /// groups before the location merge, and may fall back to plain SQL when MERGE is
        /// unavailable.
        /// </summary>
        public GroupsLocationsProfilesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;

            // Without log information no event logs are written
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Builds a logging updater. The connection, employee id and log time all come from the
        /// LogInfo, so a null argument throws at the first property access.
        /// </summary>
        public GroupsLocationsProfilesDb(LogInfo logInformation)
        {
            // Log information provides the employee and time used for the event logs
            mSuppressLogs = false;

            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }


        public void Add(WcfProfileToLocation profileToLocation)
        {
            // Inserts exactly one assignment and writes OwnerID into the GroupId column. Nothing
            // here checks for an existing row with the same group and location, so whether a
            // duplicate is rejected depends on the database schema.
            const string sql = @"INSERT INTO Groups_Locations_Profiles
            (GroupId, LocationId, ProfileId)
            VALUES
            (@groupId, @locationId, @profileId)";

            using(var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", System.Data.SqlDbType.Int, profileToLocation.OwnerID));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", System.Data.SqlDbType.Int, profileToLocation.LocationID));
                command.Parameters.Add(DalFactory.GetDbParameter("@profileId", System.Data.SqlDbType.Int, profileToLocation.ProfileID));
                // Runs the insert immediately on the shared connection. Any database error
                // propagates to the caller, and the using block still disposes the command.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk form of Add. It copies the list into a three-column DataTable and hands the whole
        /// table to DalFactory.BulkInsert in a single call instead of one INSERT per row. An empty
        /// list yields a table with no rows, and a null list throws at profiles.Count.
        /// </summary>
        public void Add(List<WcfProfileToLocation> profiles)
        {
            //Create the datatable
            using(var profilesDataTable = new DataTable())
            {
                // The column names and order mirror the target table, so the bulk copy can place
                // each value in the matching column.
                profilesDataTable.Columns.Add("GroupId", typeof(Int32));
                profilesDataTable.Columns.Add("LocationId", typeof(Int32));
                profilesDataTable.Columns.Add("ProfileId", typeof(Int32));

                //Populate it
                for(int i = 0; i < profiles.Count; i++)
                {
                    profilesDataTable.Rows.Add(profiles[i].OwnerID, profiles[i].LocationID, profiles[i].ProfileID);
                }

                // The table name is passed without a temp prefix, so these rows go straight into
                // the live table. They do not pass through the reconcile logic the Update methods
                // use.
                DalFactory.BulkInsert(mDbConnection, "Groups_Locations_Profiles", profilesDataTable);
            }
        }

        /// <summary>
        /// Replaces the full set of group assignments at one location with the given array. Groups
        /// in the array get their profile inserted or changed, groups missing from it lose their
        /// assignment at this location, and rows at other locations are untouched. Each TargetID is
        /// read as a group id, which matches what GetGroupProfilesForLocation returns. The method
        /// returns the EventLog rows it created, or an empty list when logging is suppressed.
        /// </summary>
        public List<WcfEventLog> UpdateGroupProfilesForLocation(Int32 locationId, WcfProfileRelation[] profiles)
        {
            List<WcfEventLog> logs;

            //Create the datatable
            using(var profilesDataTable = new DataTable())
            {
                // Column order GroupId, ProfileId matches TempGroupsLocation below, which the bulk
                // copy fills from this table.
                profilesDataTable.Columns.Add("GroupId", typeof(Int32));
                profilesDataTable.Columns.Add("ProfileId", typeof(Int32));

                //Populate it
                for(var i = 0; i < profiles.Length; i++)
                {
                    // Each array entry becomes one row. Duplicates and unknown ids are copied
                    // exactly as given.
                    profilesDataTable.Rows.Add(profiles[i].TargetID, profiles[i].ProfileID);
                }

                //List of statements to create our temporary table
                string createTempTables =
                $@"
                {DalFactory.CREATE_TEMP_TABLE}TempGroupsLocation
                (
                    GroupId    int,
                    ProfileId  int
                );
                {DalFactory.CREATE_TEMP_TABLE}TempLog
                (
                    GroupId      int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ";

                //Execute it
                using (var command = DalFactory.GetDbCommand(createTempTables, mDbConnection))
                {
                    // TempGroupsLocation holds the desired state for the location. TempLog will
                    // receive one row per changed assignment, with OldProfileId null for an insert
                    // and NewProfileId null for a delete. Both tables must exist before BulkInsert
                    // targets the first one, which is why this command runs before the bulk copy.
                    command.ExecuteNonQuery();
                }

                //Bulk insert
                DalFactory.BulkInsert(mDbConnection, $"{DalFactory.TEMP_TABLE_PREFIX}TempGroupsLocation", profilesDataTable);
            }



            //Remove any entries that aren't a resource
            if(mSuppressLogs)
            {
                //Create the SQL
                string nonGroupsAreSkipped =
$@"
                DELETE FROM {DalFactory.TEMP_TABLE_PREFIX}TempGroupsLocation WHERE GroupId IN
                (SELECT temp.GroupId FROM {DalFactory.TEMP_TABLE_PREFIX}TempGroupsLocation AS temp
                    LEFT JOIN Groups ON temp.GroupId = Groups.Id WHERE Groups.Id IS NULL)";

                //Execute it
                using(var command = DalFactory.GetDbCommand(nonGroupsAreSkipped, mDbConnection))
                {
                    // Runs only in non-logging mode. The LEFT JOIN with IS NULL finds temp rows
                    // whose GroupId has no Groups row and deletes them, so the reconcile step
                    // never adds assignments for such ids. In logging mode these rows are kept.
                    command.ExecuteNonQuery();
                }
            }



            // SupportsMerge chooses between one MERGE statement, which can also capture old and
            // new values for the log, and three separate statements, which cannot.
            if(DalFactory.SupportsMerge)
            {
                // MERGE command allows simultaneous insert, update, and delete
                // Log all entries that were changed, using a temp table
                //    then a hard log is inserted at the end without conversion
                Int32 numUpdated;
                // Example for location 5 holding group 1→10 and group 2→20, with input group 1→11
                // and group 3→30. Group 1 is updated and logged as (1, 10, 11), group 3 is
                // inserted as (3, null, 30), and group 2 is deleted as (2, 20, null). A group
                // already holding the requested profile matches but fails the <> test, so it is
                // neither changed nor logged. The LocationId test on NOT MATCHED BY SOURCE
                // confines deletion to this location, because rows at other locations never match
                // the ON clause.
                string mergeSql =
$@"
                MERGE Groups_Locations_Profiles AS glp
                USING
                (SELECT GroupId, ProfileId FROM #TempGroupsLocation) AS Source
                    ON (glp.GroupId = Source.GroupId AND glp.LocationId = @locationId)
                    WHEN MATCHED AND glp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (GroupId, LocationId, ProfileId)
                    VALUES (Source.GroupId, @locationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND glp.LocationId = @locationId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.GroupId, DELETED.GroupId) GroupId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;
            ";

                //Execute it
                using(var command = DalFactory.GetDbCommand(mergeSql, mDbConnection))
                {
                    // One parameter serves the ON clause, the inserted LocationId and the delete
                    // filter.
                    command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                    // Each MERGE action writes exactly one OUTPUT row, so this affected-row count
                    // equals the number of TempLog rows.
                    numUpdated = command.ExecuteNonQuery();
                }



                if(!mSuppressLogs)
                {
                    // We only care about direct paths
                    Int32 locationParentId = new LocationTreeDb(mDbConnection).GetParentLocationLoggingForLocationId(locationId);
                    // locationParentId, fetched from LocationTreeDb, becomes ParentSourceID on
                    // every log row, since all changes in this call belong to one location. The
                    // merged row count only presizes the list, because some TempLog rows may
                    // produce no log.
                    logs = new List<WcfEventLog>(numUpdated);

                    //Create the SQL
                    string logInsert =
$@"
                    INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        GroupId,
                        EmployeeId,
                        LocationSourceId,
                        ParentGroupID,
                        ParentSourceID,
                        DataType,
                        DataIdWas,
                        DataIdIs,
                        Data)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        @changeActionId,
                        temp.GroupId,
                        @responsibleEmployeeId,
                        @locationId,
                        grps.HomeLocationId,
                        @locationParentId,
                        @dataType,
                        temp.OldProfileId,
                        temp.NewProfileId,
                        ISNULL(OldProfile.Name, '{{}}') + @changeSymbol + ISNULL(NewProfile.Name, '{{}}')
                    FROM #TempLog temp
                    LEFT JOIN Profiles OldProfile ON OldProfile.Id = temp.OldProfileId
                    LEFT JOIN Profiles NewProfile ON NewProfile.Id = temp.NewProfileId
                    INNER JOIN Groups grps ON grps.ID = temp.GroupId
                ";

                    //Execute it
                    using(var command = DalFactory.GetDbCommand(logInsert, mDbConnection))
                    {
                        // Each TempLog row becomes one EventLog row. GroupId comes from the temp
                        // row and ParentGroupID from the group's HomeLocationId. Data is built as
                        // old name, change symbol, new name, with {} standing in for the absent
                        // side of an insert or delete; the braces are doubled in the source only
                        // because the string is interpolated. The INNER JOIN on Groups drops rows
                        // whose group has no Groups record.
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                        // Both location values are bound per call, while the employee, time and
                        // constant fields come from AddLoggingParameters.
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationParentId", SqlDbType.Int, locationParentId));
                        // Binds the remaining five parameters that the SQL references. Without
                        // this call the command fails on undeclared parameters.
                        AddLoggingParameters(command);
                        // OUTPUT INSERTED.* streams back the EventLog rows exactly as stored, so
                        // the returned objects need no second query.
                        using(var reader = command.ExecuteReader())
                        {
                            while(reader.Read())
                            {
                                // EventLogDb maps each returned row. The list therefore holds
                                // exactly the logs that were written, in the order the reader
                                // returns them.
                                logs.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    // Non-logging mode still applies the merge but reports no changes.
                    logs = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // Only MERGE fills TempLog with old and new profile ids, so logging mode refuses
                // this branch by throwing.
                if(!mSuppressLogs)
                {
                    // Logging is only supported together with MERGE
                    throw new NotSupportedException();
                }
                else
                {
                    logs = new List<WcfEventLog>(0);

                    //Create the SQL
                    string oldSql =
$@"
                    UPDATE Groups_Locations_Profiles
                    SET ProfileId = (
                        SELECT ProfileId FROM TempGroupsLocation 
                        WHERE Groups_Locations_Profiles.GroupId = TempGroupsLocation.GroupId
                            AND Groups_Locations_Profiles.LocationId = @locationId)
                    WHERE EXISTS (
                        SELECT 1 FROM TempGroupsLocation
                        WHERE Groups_Locations_Profiles.GroupId = TempGroupsLocation.GroupId
                            AND Groups_Locations_Profiles.LocationId = @locationId);

                    INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId)
                        SELECT GroupId, @locationId, ProfileId FROM TempGroupsLocation
                        WHERE NOT EXISTS (
                            SELECT 1 FROM Groups_Locations_Profiles
                            WHERE Groups_Locations_Profiles.GroupId = TempGroupsLocation.GroupId
                                AND Groups_Locations_Profiles.LocationId = @locationId);

                    DELETE FROM Groups_Locations_Profiles
                        WHERE LocationId = @locationId
                            AND NOT EXISTS (
                                SELECT 1 FROM TempGroupsLocation
                                WHERE Groups_Locations_Profiles.GroupId = TempGroupsLocation.GroupId
                                    AND Groups_Locations_Profiles.LocationId = @locationId);
                ";

                    // Reaches the same final state for this location in three statements. Existing
                    // rows for listed groups get their new profile, listed groups without a row at
                    // the location are inserted, and rows at the location whose group is not
                    // listed are deleted. Unlike the MERGE, the UPDATE also rewrites rows whose
                    // profile is already equal.
                    using(var command = DalFactory.GetDbCommand(oldSql, mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                        command.ExecuteNonQuery();
                    }
                }
            }

            //Clean-up the temporary tables
            {
                // Drops both temp tables on every path that reaches this point, so a later call on
                // the same connection can create them again under the same names.
                string dropTempTables =
                $@"
                DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempLog;
                DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempGroupsLocation;
                ";

                using(var command = DalFactory.GetDbCommand(dropTempTables, mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }

            return logs;
        }

        /// <summary>
        /// Mirror of UpdateGroupProfilesForLocation with the roles swapped. It replaces every
        /// location assignment of one group, reading each TargetID as a location id, which is the
        /// shape GetLocationProfilesForGroup returns. Unlike the location variant, no rows with
        /// unknown ids are pruned before the merge, in either logging mode.
        /// </summary>
        public List<WcfEventLog> UpdateLocationProfilesForGroup(Int32 groupId, List<WcfProfileRelation> profiles)
        {
            List<WcfEventLog> logs;

            //Create the datatable
            using(var profilesDataTable = new DataTable())
            {
                // Column order LocationId, ProfileId matches TempLocationsGroup below.
                profilesDataTable.Columns.Add("LocationId", typeof(Int32));
                profilesDataTable.Columns.Add("ProfileId", typeof(Int32));

                //Populate it
                for(var i = 0; i < profiles.Count; i++)
                {
                    profilesDataTable.Rows.Add(profiles[i].TargetID, profiles[i].ProfileID);
                }

                //List of statements to create our temporary table
                string createTempTables =
                $@"
                {DalFactory.CREATE_TEMP_TABLE}TempLocationsGroup
                (
                    LocationId   int,
                    ProfileId    int
                );
                {DalFactory.CREATE_TEMP_TABLE}TempLog
                (
                    LocationId   int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ";

                //Execute it
                using (var command = DalFactory.GetDbCommand(createTempTables, mDbConnection))
                {
                    // Creates both temp tables before the bulk copy needs TempLocationsGroup to
                    // exist. TempLog is keyed by LocationId here.
                    command.ExecuteNonQuery();
                }

                //Bulk insert
                DalFactory.BulkInsert(mDbConnection, $"{DalFactory.TEMP_TABLE_PREFIX}TempLocationsGroup", profilesDataTable);
            }



            // Same choice as in the location variant: MERGE is required for logging, and the plain
            // path is allowed only without it.
            if(DalFactory.SupportsMerge)
            {
                // MERGE command allows simultaneous insert, update, and delete
                // Log all entries that were changed, using a temp table
                //    then a hard log is inserted at the end without conversion
                Int32 numUpdated;
                // Same reconcile, keyed the other way round. Rows match on LocationId for this
                // group only, an unchanged profile writes no TempLog row, and the GroupId test on
                // NOT MATCHED BY SOURCE limits deletions to this group's rows.
                string mergeSql =
$@"
                MERGE Groups_Locations_Profiles AS glp
                USING
                (SELECT LocationId, ProfileId FROM #TempLocationsGroup) AS Source
                    ON (glp.LocationId = Source.LocationId AND glp.GroupId = @groupId)
                    WHEN MATCHED AND glp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (GroupId, LocationId, ProfileId)
                    VALUES (@groupId, Source.LocationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND glp.GroupId = @groupId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.LocationId, DELETED.LocationId) LocationId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;
            ";

                //Execute it
                using(var command = DalFactory.GetDbCommand(mergeSql, mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));

                    // The affected-row count equals the TempLog row count, one per insert, update
                    // or delete.
                    numUpdated = command.ExecuteNonQuery();
                }



                if(!mSuppressLogs)
                {
                    // We only care about direct paths
                    Int32 groupParentId = new WcfGroupGetter(mDbConnection, null, null).GetByPrimaryKey(groupId).HomeLocationId;
                    // groupParentId is the group's HomeLocationId, read through WcfGroupGetter,
                    // and it fills ParentGroupID on every log row. The getter is called before the
                    // log list exists, so a failure there leaves no partial result.
                    logs = new List<WcfEventLog>(numUpdated);

                    //Create the SQL
                    string logInsert =
$@"
                        INSERT INTO EventLog (
                            EventTime,
                            ActionId,
                            GroupId,
                            EmployeeId,
                            LocationSourceId,
                            ParentGroupID,
                            ParentSourceID,
                            DataType,
                            DataIdWas,
                            DataIdIs,
                            Data)
                        OUTPUT
                            INSERTED.*
                        SELECT
                            @time,
                            @changeActionId,
                            @groupId,
                            @responsibleEmployeeId,
                            temp.LocationId,
                            @groupParentId,
                            CASE
                                WHEN {LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc")} THEN temp.LocationId
                                ELSE tree.Ancestor
                            END,
                            @dataType,
                            temp.OldProfileId,
                            temp.NewProfileId,
                            ISNULL(OldProfile.Name, '()') + @changeSymbol + ISNULL(NewProfile.Name, '()')
                        FROM #TempLog temp
                        LEFT JOIN Profiles OldProfile ON OldProfile.Id = temp.OldProfileId
                        LEFT JOIN Profiles NewProfile ON NewProfile.Id = temp.NewProfileId
                        INNER JOIN Locations loc ON loc.Id = temp.LocationId
                        LEFT JOIN LocationsClosure tree ON tree.Descendant = temp.LocationId AND tree.Depth = 1
                    ";

                    //Execute it
                    using(var command = DalFactory.GetDbCommand(logInsert, mDbConnection))
                    {
                        // ParentSourceID depends on each row's location. When the filter generated
                        // by LocationTreeDb matches the location's type, the location itself is
                        // used; otherwise the depth-1 LocationsClosure row supplies its direct
                        // parent. The LEFT JOIN leaves the value null for a location without a
                        // depth-1 ancestor. Missing profile names show as () here, and the INNER
                        // JOIN on Locations drops rows whose location has no Locations record.
                        command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@groupParentId", SqlDbType.Int, groupParentId));
                        // Adds the same five shared logging parameters used by the location
                        // variant.
                        AddLoggingParameters(command);
                        using(var reader = command.ExecuteReader())
                        {
                            while(reader.Read())
                            {
                                // Each returned EventLog row is mapped through EventLogDb. The
                                // capacity set above from numUpdated is only a size hint.
                                logs.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    // Non-logging mode merges but reports nothing.
                    logs = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // The plain-SQL path records no old or new profile ids, so logging mode throws
                // here.
                if(!mSuppressLogs)
                {
                    // Logging is only supported together with MERGE
                    throw new NotSupportedException();
                }
                else
                {
                    logs = new List<WcfEventLog>(0);

                    //Create the SQL
                    string oldSql =
$@"
                    UPDATE Groups_Locations_Profiles
                    SET ProfileId = (
                        SELECT ProfileId FROM TempLocationsGroup 
                        WHERE Groups_Locations_Profiles.LocationId = TempLocationsGroup.LocationId
                            AND Groups_Locations_Profiles.GroupId = @groupId)
                    WHERE EXISTS (
                        SELECT 1 FROM TempLocationsGroup
                        WHERE Groups_Locations_Profiles.LocationId = TempLocationsGroup.LocationId
                            AND Groups_Locations_Profiles.GroupId = @groupId);

                    INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId)
                        SELECT @groupId, LocationId, ProfileId FROM TempLocationsGroup
                        WHERE NOT EXISTS (
                            SELECT 1 FROM Groups_Locations_Profiles
                            WHERE Groups_Locations_Profiles.LocationId = TempLocationsGroup.LocationId
                                AND Groups_Locations_Profiles.GroupId = @groupId);

                    DELETE FROM Groups_Locations_Profiles
                        WHERE GroupId = @groupId
                            AND NOT EXISTS (
                                SELECT 1 FROM TempLocationsGroup
                                WHERE Groups_Locations_Profiles.LocationId = TempLocationsGroup.LocationId
                                    AND Groups_Locations_Profiles.GroupId = @groupId);

                ";

                    // Performs the same three-step update, insert and delete as the location
                    // variant, keyed by LocationId and limited to @groupId.
                    using(var command = DalFactory.GetDbCommand(oldSql, mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                        command.ExecuteNonQuery();
                    }
                }
            }

            //Clean-up the temporary tables
            {
                // Removes both temp tables so the names can be reused on this connection.
                string dropTempTables =
                $@"
                DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempLog;
                DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempLocationsGroup;
                ";

                using(var command = DalFactory.GetDbCommand(dropTempTables, mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }

            return logs;
        }

        public List<WcfProfileToLocation> GetListOfAll()
        {
            // Returns every assignment row with no filter, each one mapped through
            // ExtractFromDataReader.
            const string sql = "SELECT * FROM Groups_Locations_Profiles";

            using(var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                var toReturn = new List<WcfProfileToLocation>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        toReturn.Add(ExtractFromDataReader(reader));
                    }
                }
                return toReturn;
            }
        }

        /// <summary>
        /// Gets the profiles assigned to the location for a given group
        /// </summary>
        public List<WcfProfileRelation> GetLocationProfilesForGroup(Int32 groupId)
        {
            // Returns one relation per row for the group, with TargetID holding the LocationId. An
            // unknown group yields an empty list.
            const string sql = "SELECT * FROM Groups_Locations_Profiles WHERE GroupId = @groupId";

            using(var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", System.Data.SqlDbType.Int, groupId));
                var toReturn = new List<WcfProfileRelation>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The relation keeps only the location and profile columns, because the
                        // group is already fixed by the parameter.
                        toReturn.Add(new WcfProfileRelation {
                            TargetID = Convert.ToInt32(dr["LocationId"]), ProfileID = Convert.ToInt32(dr["ProfileId"])});
                    }
                }
                return toReturn;
            }
        }

        /// <summary>
        /// Gets the profiles assigned to the groups for a given location
        /// </summary>
        public List<WcfProfileRelation> GetGroupProfilesForLocation(Int32 locationId)
        {
            // Returns one relation per row at the location, with TargetID holding the GroupId. The
            // result can be fed straight back into UpdateGroupProfilesForLocation.
            using (DbCommand command = DalFactory.GetDbCommand(
                "SELECT * FROM Groups_Locations_Profiles WHERE LocationId = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                var toReturn = new List<WcfProfileRelation>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        toReturn.Add(new WcfProfileRelation
                        {
                            TargetID = Convert.ToInt32(dr["GroupId"]),
                            ProfileID = Convert.ToInt32(dr["ProfileId"])
                        });
                    }
                }
                return toReturn;
            }
        }




        /// <summary>
        /// Supplies the five parameters shared by both EventLog inserts. The action id and data
        /// type are the same for both update directions, and the time and employee come from the
        /// LogInfo constructor.
        /// </summary>
        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", System.Data.SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId", System.Data.SqlDbType.Int, mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeActionId", System.Data.SqlDbType.Int, (Int32)LogActions.GroupAssignLocationToProfile));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", System.Data.SqlDbType.Int, (Int32)EventLogDataTypes.Profiles));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", System.Data.SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
        }

        /// <summary>
        /// Maps one Groups_Locations_Profiles row, storing the GroupID column in OwnerID.
        /// Convert.ToInt32 throws if any of the three columns holds DBNull.
        /// </summary>
        private static WcfProfileToLocation ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfProfileToLocation
            {
                OwnerID = Convert.ToInt32(dr["GroupID"]),
                LocationID = Convert.ToInt32(dr["LocationId"]),
                ProfileID = Convert.ToInt32(dr["ProfileId"])
            };
        }

        /// <summary>
        /// Builds one LocationTreeProfilePicker per active location in the direct tree, covering
        /// the root and each location paired with its depth-1 parent. Each picker holds the group's
        /// directly assigned profile, the profiles the viewing employee can grant there, the
        /// profiles the group inherits from ancestor locations, and the employee's visibility of
        /// the location. The callback is passed unchanged into every picker.
        /// </summary>
        public List<LocationTreeProfilePicker> GetLocationsTreeProfilePickerForGroup(Int32 groupId, Int32 viewEmployeeId, Action isChangedCallback)
        {
            // The first UNION branch yields one row per location and grantable profile, with the
            // inherited columns null. The second branch yields one row per inherited profile, with
            // the location columns null. Placeholders {0} to {6} are filled by the arguments that
            // follow the SQL. depthTree measures each location's distance from the root, so
            // ordering by Depth places parents before children.
            using(var command = DalFactory.GetDbCommand(string.Format(@"
/* Pull location info, elp selected profile, grantable profiles, visibility
   Include null placeholder columns for inherited profiles, pulled in with UNION ALL below
*/
SELECT
   tree.Descendant AS LocationID
  ,tree.Ancestor AS ParentID
  ,loc.Name AS LocationName
  ,loc.LocationType AS LocationType
  ,COALESCE(temp.ProfileId,-1) AS ElpSelectedProfileid
  ,COALESCE(temp.Name, '') AS ElpSelectedProfileName
  ,grantableProfiles.Id AS GrantId
  ,grantableProfiles.Name AS GrantName
  ,COALESCE(viewPermission.IsVisible, 0) AS IsLocationVisible
  ,CAST(NULL AS int) AS InheritedProfileId
  ,CAST(NULL AS nvarchar) AS InheritedProfileName
  ,CAST(NULL AS int) AS InheritedSourceId
  ,CAST(NULL AS nvarchar) AS InheritedSourceName
  ,CAST(NULL AS int) AS InheritedSourceIsGroup
  ,depthTree.Depth AS Depth
FROM LocationsClosure tree
  INNER JOIN Locations AS loc ON loc.Id = tree.Descendant
  INNER JOIN LocationsClosure depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {0}
  LEFT JOIN (SELECT DISTINCT InventoryLocationId FROM Devices) AS dev ON loc.Id = dev.InventoryLocationId
  LEFT JOIN
    (
	/* Gets the direct assigned profile for an group at a location */
	SELECT
	  LocationId
	  ,ProfileId
	  ,p.Name
	FROM Groups_Locations_Profiles glp INNER JOIN Profiles p ON glp.ProfileId = p.Id
    WHERE glp.GroupId = @groupId
    ) temp ON temp.LocationId = loc.ID

  /* Gets all grantable profiles for each location */
LEFT JOIN {1} AS heldProfiles

  /* Get grantable profiles based on effective profiles held by viewing employee */
  LEFT JOIN ProfilesGranting PG ON pg.GrantingProfileId = heldProfiles.ID
) GRANTABLE_IDS
  ON GRANTABLE_IDS.LocationId = tree.Descendant

  /* Join grantable profile ids back to profile table to get display names */
  LEFT JOIN Profiles AS grantableProfiles ON grantableProfiles.ID = GRANTABLE_IDS.TargetProfileId

  LEFT JOIN {2}
    viewPermission ON viewPermission.Descendant = tree.Descendant

/* Only care about direct paths, add descendant = 1 to include root node */
WHERE (tree.Depth = 1 OR tree.Descendant = {3}) AND loc.LocationType <> {4} AND loc.Deactivated = 0

UNION ALL

/* Get inherited profiles at each location
   Include null placeholder columns to line up with info selected in top query
 */
SELECT
   tree.Descendant
  ,tree.Ancestor
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS int)
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,inherited.ProfileId
  ,inherited.ProfileName
  ,inherited.SourceId
  ,inherited.SourceName
  ,inherited.SourceIsGroup
  ,depthTree.Depth
FROM LocationsClosure tree
  INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors with target group (don't inherit from other groups) */
  SELECT
	 tree.Descendant
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON glp.LocationId = tree.Ancestor
    
    INNER JOIN Locations loc ON loc.Id = glp.LocationId
    INNER JOIN Profiles P ON glp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND glp.GroupId = @groupId
  ) inherited ON inherited.Descendant = tree.Descendant
  INNER JOIN LocationsClosure depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {5}
  WHERE tree.Depth = 1 OR tree.Descendant = {6}

ORDER BY Depth, ParentID, LocationID",

ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID,

@"
(SELECT DISTINCT
   Descendant AS LocationId
  ,pg.TargetProfileId
  FROM
  (  SELECT
       tree.Descendant
      ,P.Id
     FROM LocationsClosure tree
       INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
       INNER JOIN Profiles P ON elp.ProfileId = P.ID
      WHERE elp.EmployeeId = @viewingEmployeeId
     UNION
     SELECT
       tree.Descendant
      ,P.Id
     FROM LocationsClosure tree
       INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
       INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
       INNER JOIN Profiles p ON p.ID = glp.ProfileId
     WHERE eg.EmployeeId = @viewingEmployeeId)",

     QueryStrings.PermissionSubQuery(Permissions.StationManagement),
     ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID,
     -1, // excluded location type: no virtual reservoir type exists any more
     ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID,
     ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID), mDbConnection))
            {
                // The held-profiles subquery collects, per location, the profiles the viewing
                // employee holds there or at any ancestor, either directly or through group
                // membership. ProfilesGranting then maps each held profile to the profiles it may
                // grant, and DISTINCT removes duplicate location and profile pairs. Both
                // parameters appear in the SQL text and must be bound.
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", System.Data.SqlDbType.Int, groupId));
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", System.Data.SqlDbType.Int, viewEmployeeId));
                var profilePickerList = new List<LocationTreeProfilePicker>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Starting at -1 makes the first row open a new workspace, unless a location
                    // id is itself -1.
                    Int32 thisLocationId = -1;
                    // Becomes true once the current location's picker has been built from a
                    // first-branch row. Only then is the workspace saved, so a location that
                    // returns only second-branch rows is dropped together with its collected
                    // lists.
                    bool rowRead = false;
                    // Holds the visibility flag from column 8. It becomes Enabled when a location
                    // has no selection and inherits nothing.
                    bool propProviderCanAccessProfiles = false;

                    var grantableProfiles = new List<NameId>();
                    var inheritedProfiles = new List<InheritedProfileDisplay>();
                    LocationTreeProfilePicker profilePicker = null;
                    while (reader.Read())
                    {
                        // Column 0 is LocationID in both UNION branches, so every row can be
                        // grouped by it. The grouping holds only while the ORDER BY keeps all rows
                        // of a location adjacent.
                        Int32 thisID = Convert.ToInt32(reader[0]);

                        //Look for rows in a different location from before
                        //This is the terminal condition for a location, and data is aggregated along the rows before saving
                        if (thisID != thisLocationId)
                        {
                            //We already had a set saved and we're going to a new one. Save that work and reset for new workspace
                            if (rowRead)
                            {
                                //Save effort
                                profilePickerList.Add(profilePicker);
                                // The picker was added by reference just above, so the lists
                                // assigned after Add still reach the stored entry.
                                profilePicker.GrantableProfiles = grantableProfiles;
                                profilePicker.InheritedProfiles = inheritedProfiles;
                                // Example: a location whose selected profile is Clear and which
                                // has no inherited profiles gets Enabled equal to its visibility
                                // flag. A location with any other selected profile, or with at
                                // least one inherited profile, is enabled even when hidden.
                                if(profilePicker.SelectedProfile.Id != (Int32)NestConstants.ClearProfileId
                                    || profilePicker.InheritedProfiles.Count > 0)
                                {
                                    profilePicker.Enabled = true;
                                }
                                else
                                {
                                    profilePicker.Enabled = propProviderCanAccessProfiles;
                                }
                            }

                            //Create new workspace
                            grantableProfiles = new List<NameId>();
                            // Every location's grantable list starts with a Clear entry, using
                            // NestConstants.ClearProfileId and the localized label, followed by
                            // any grantable profiles read from its rows.
                            grantableProfiles.Add(new NameId((Int32)NestConstants.ClearProfileId, "(" + GUIStrings.Clear + ")"));
                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            thisLocationId = thisID;
                            rowRead = false;
                        }


                        //Skip depths that are nulled out
                        if (!rowRead && !Convert.IsDBNull(reader[2]))
                        {
                            //Flag that we loaded a row so we know if we need to save the work in the worspace, if any rows come later
                            rowRead = true;

                            //The ID, Name, and Visibility are a '1-1' relationship by construction of the query. 
                            profilePicker = new LocationTreeProfilePicker(
                                thisID,
                                Convert.ToString(reader[2]),
                                (LocationTypes)Convert.ToInt32(reader[3]),
                                Convert.ToInt32(reader[1]),
                                new NameId(
                                    id: Convert.ToInt32(reader[4]),
                                    name: Convert.ToString(reader[5])
                                ),
                                isChangedCallback
                            );
                            // Columns 1 to 5 and 8 come only from first-branch rows and repeat on
                            // each of them, so reading them once per location is enough. The
                            // picker is built whenever such a row arrives, whether before or after
                            // the inherited rows.
                            propProviderCanAccessProfiles = Convert.ToBoolean(reader[8]);
                        }

                        //Grab the available options from the profiles the employee holds here
                        if (!Convert.IsDBNull(reader[6]))
                        {
                            // A null GrantId comes either from second-branch rows or from a
                            // location with no grantable profile, so only real ids are added.
                            grantableProfiles.Add(new NameId(
                                id: Convert.ToInt32(reader[6]),
                                name: Convert.ToString(reader[7])
                            ));
                        }

                        //Inherited profiles, if any
                        if (!Convert.IsDBNull(reader[9]))
                        {
                            // Each inherited row names the profile and the ancestor location where
                            // the group holds it. SourceIsGroup is always 0 in this query.
                            inheritedProfiles.Add(new InheritedProfileDisplay(
                                Convert.ToInt32(reader[9]),
                                Convert.ToString(reader[10]),
                                Convert.ToInt32(reader[11]),
                                Convert.ToString(reader[12]),
                                Convert.ToBoolean(reader[13])));
                        }
                    }
                    // The last location has no following row to trigger its save, so it is
                    // finalized here using the same Enabled rule.
                    if (rowRead)
                    {
                        //Save effort
                        profilePickerList.Add(profilePicker);
                        profilePicker.GrantableProfiles = grantableProfiles;
                        profilePicker.InheritedProfiles = inheritedProfiles;
                        if(profilePicker.SelectedProfile.Id != (Int32)NestConstants.ClearProfileId
                            || profilePicker.InheritedProfiles.Count > 0)
                        {
                            profilePicker.Enabled = true;
                        }
                        else
                        {
                            profilePicker.Enabled = propProviderCanAccessProfiles;
                        }
                    }
                }
                return profilePickerList;
            }
        }

        /// <summary>
        /// Builds one ObjectProfilePicker per active group for a single location. Each picker holds
        /// the group's assigned profile there, the profiles the group inherits from ancestors of
        /// that location, and the viewer's visibility of the group's home location. A group is
        /// returned only if it is visible, has a selection, or inherits something; unlike the tree
        /// picker, the method omits other groups rather than disabling them.
        /// </summary>
        public List<ObjectProfilePicker> GetGroupsProfilePickerForLocation(Int32 locationId, Int32 viewEmployeeId, Action isChangedCallback)
        {
            //Cache this location's available employee profiles for fast lookup
            var profilesGrantableByEmployeeAtLocation = new ProfilesGrantingDb(mDbConnection).GetProfilesGrantableByEmployeeAtLocation(viewEmployeeId, locationId);

            // The first branch yields one row per active group with its assignment at
            // @targetLocationId, using -1 and an empty name when there is none. The second branch
            // yields one row per profile the group holds at a strict ancestor of the location,
            // with the group columns null. Ordering by groupId alone keeps each group's rows
            // together.
            using(var command = DalFactory.GetDbCommand(@"
SELECT
   g.Id AS groupId
  ,g.Name
  ,g.HomeLocationId
  ,COALESCE(temp.ProfileId,-1) AS GlpSelectedProfileid
  ,COALESCE(temp.Name, '') AS GlpSelectedProfileName
  ,COALESCE(viewPermission.IsVisible, 0) AS IsGroupVisible
  ,CAST(NULL AS int) AS InheritedProfileId
  ,CAST(NULL AS nvarchar) AS InheritedProfileName
  ,CAST(NULL AS int) AS InheritedSourceId
  ,CAST(NULL AS nvarchar) AS InheritedSourceName
  ,CAST(NULL AS int) AS InheritedSourceIsGroup
FROM Groups g
  LEFT JOIN
    (
	/* Gets the direct assigned profile for employees at the location */
	SELECT
	  GroupId
	  ,ProfileId
	  ,p.Name
	FROM Groups_Locations_Profiles glp INNER JOIN Profiles p ON glp.ProfileId = p.Id
    WHERE glp.LocationId = @targetLocationId
    ) temp ON temp.GroupId = g.ID

  LEFT JOIN
" + QueryStrings.PermissionSubQuery(Permissions.GroupManagement)
+ @" viewPermission ON viewPermission.Descendant = g.HomeLocationID
WHERE g.Deactivated = 0

  UNION ALL

/* Get inherited profiles at each location
   Include null placeholder columns to line up with info selected in top query
 */
SELECT
   g.ID
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS int) AS GlpSelectedProfileid
  ,CAST(NULL AS nvarchar) AS GlpSelectedProfileName
  ,CAST(NULL AS int) AS IsGroupVisible
  ,inherited.ProfileId
  ,inherited.ProfileName
  ,inherited.SourceId
  ,inherited.SourceName
  ,inherited.SourceIsGroup
FROM Groups g
 INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors of the groups */
  SELECT
	 glp.GroupId
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON glp.LocationId = tree.Ancestor
    INNER JOIN Locations loc ON loc.Id = glp.LocationId
    INNER JOIN Profiles P ON glp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND tree.Descendant = @targetLocationId
  ) inherited ON inherited.GroupId = g.ID
WHERE g.Deactivated = 0
ORDER BY groupId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", System.Data.SqlDbType.Int, viewEmployeeId));
                var profilePickerList = new List<ObjectProfilePicker>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Starting at -1 makes the first row open a new workspace, unless a group id
                    // is itself -1.
                    int thisGroupId = -1;
                    bool rowRead = false;
                    bool propProviderCanAccessProfiles = false;

                    var inheritedProfiles = new List<InheritedProfileDisplay>();
                    ObjectProfilePicker profilePicker = null;
                    while (reader.Read())
                    {
                        Int32 thisID = Convert.ToInt32(reader[0]);

                        //Look for rows in a different group from before
                        //This is the terminal condition for a group, and data is aggregated along the rows before saving
                        if (thisID != thisGroupId)
                        {
                            //We already had a set saved and we're going to a new one. Save that work and reset for new workspace
                            if (rowRead)
                            {
                                // Example: a hidden group whose selection equals ClearProfileId
                                // and which has no inherited rows is discarded, while the same
                                // group with one inherited profile is kept. Every kept picker
                                // receives the single grantable list fetched before the query.
                                if(propProviderCanAccessProfiles || profilePicker.SelectedProfile.Id != (Int32)NestConstants.ClearProfileId || inheritedProfiles.Count > 0)
                                {
                                    //Save effort
                                    profilePicker.GrantableProfiles = profilesGrantableByEmployeeAtLocation;

                                    //Load and process the inherited profiles
                                    profilePicker.SetInheritedProfiles(inheritedProfiles);

                                    // The picker is added only after its lists are set, unlike the
                                    // tree variant, because pickers that fail the test above are
                                    // never stored.
                                    profilePickerList.Add(profilePicker);
                                }
                            }

                            //Create new workspace
                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            thisGroupId = thisID;
                            rowRead = false;
                        }


                        //Skip depths that are nulled out
                        if (!rowRead && !Convert.IsDBNull(reader[1]))
                        {
                            //Flag that we loaded a row so we know if we need to save the work in the workspace, if any rows come later
                            rowRead = true;

                            //The Group ID, Name, and Visibility are a '1-1' relationship by construction of the query. 
                            profilePicker = new ObjectProfilePicker(
                                Convert.ToInt32(reader[0]),
                                Convert.ToString(reader[1]),
                                Convert.ToInt32(reader[2]),
                                new NameId(
                                    id: Convert.ToInt32(reader[3]),
                                    name: Convert.ToString(reader[4])
                                ),
                                isChangedCallback,
                                HotLinkTargetTypes.LocationsTab);

                            // Only first-branch rows have a non-null name in column 1. Columns 0
                            // to 5 repeat on each of those rows, so one read per group is enough.
                            propProviderCanAccessProfiles = Convert.ToBoolean(reader[5]);
                        }

                        // Second-branch rows carry the inherited profile, its source location and
                        // SourceIsGroup in columns 6 to 10.
                        if (!Convert.IsDBNull(reader[6]))
                        {
                            inheritedProfiles.Add(new InheritedProfileDisplay(
                                Convert.ToInt32(reader[6]),
                                Convert.ToString(reader[7]),
                                Convert.ToInt32(reader[8]),
                                Convert.ToString(reader[9]),
                                Convert.ToBoolean(reader[10])));
                        }
                    }
                    // The last group has no following row to trigger its save, so it is finalized
                    // here using the same keep rule.
                    if (rowRead)
                    {
                        if(propProviderCanAccessProfiles || profilePicker.SelectedProfile.Id != (Int32)NestConstants.ClearProfileId || inheritedProfiles.Count > 0)
                        {
                            //Save effort
                            profilePicker.GrantableProfiles = profilesGrantableByEmployeeAtLocation;

                            //Load and process the inherited profiles
                            profilePicker.SetInheritedProfiles(inheritedProfiles);

                            profilePickerList.Add(profilePicker);
                        }
                    }
                }
                return profilePickerList;
            }
        }
    }
}
