/*
 * Reads and rewrites rows of Employees_Locations_Profiles, which link an employee, a location and
 * a profile, and builds picker rows for editing those links. Each instance works on one connection
 * and fixes its logging mode in the constructor: the connection-only constructor turns logging
 * off, and the LogInfo constructor turns it on and records who made the change and when. The two
 * sync methods stage the wanted pairs in temp tables and reconcile the real table with MERGE,
 * capturing each change into a log temp table. When logging is on, they turn those captured
 * changes into EventLog rows and return them. The picker methods each run one UNION ALL query and
 * fold consecutive rows that share an id into one picker.
 */
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.DisplayClasses;
using ToolControlOperations.EventLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Serves both the single-row and the bulk updater interfaces for WcfProfileToLocation. No
    /// method here opens, closes or disposes mDbConnection, so its lifetime and any transaction
    /// around these calls belong to the caller.
    /// </summary>
    public class EmployeeLocationProfilesDb :
        IDbUpdater<WcfProfileToLocation>,
        IDbUpdaterBulk<WcfProfileToLocation>
    {
        readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, the sync methods write no EventLog rows and return empty lists, and
        /// UpdateEmployeeProfilesForLocation drops staged employees that have no Employees row.
        /// When false, a provider without MERGE makes both sync methods throw.
        /// </summary>
        readonly bool mSuppressLogs;
        readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Stays default(DateTime) under the connection-only constructor. That does no harm,
        /// because AddLoggingParameters is reached only inside the blocks that run when logging is
        /// on.
        /// </summary>
        readonly DateTime mLogTime;

        /// <summary>
        /// Logging-free instance; the sync methods on it change data but never write EventLog rows.
        /// </summary>
        public EmployeeLocationProfilesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1; //- 1 used for insertion not associated with an employee
        }

        /// <summary>
        /// Logging instance: every event written by this instance shares the one LogInfo time and
        /// employee, however many rows a sync call changes.
        /// </summary>
        public EmployeeLocationProfilesDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        /// <summary>
        /// Inserts one row with no check for an existing link. OwnerID is stored as EmployeeId.
        /// </summary>
        public void Add(WcfProfileToLocation locationProfile)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO Employees_Locations_Profiles
            (EmployeeId, LocationId, ProfileId)
            VALUES
            (@employeeId, @locationId, @profileId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, locationProfile.OwnerID));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationProfile.LocationID));
                command.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, locationProfile.ProfileID));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk form of Add. It copies each item into an in-memory DataTable and hands the whole
        /// table to DalFactory.BulkInsert in one call, so an empty list still makes one call with
        /// no rows.
        /// </summary>
        public void Add(List<WcfProfileToLocation> profiles)
        {
            using (DataTable table = new DataTable())
            {
                // Columns are declared in the same order as the three values passed to Rows.Add
                // below, so each value lands in the column at its position.
                table.Columns.Add("EmployeeId", typeof(Int32));
                table.Columns.Add("LocationId", typeof(Int32));
                table.Columns.Add("ProfileId", typeof(Int32));

                for (int i = 0; i < profiles.Count; i++)
                {
                    table.Rows.Add(profiles[i].OwnerID, profiles[i].LocationID, profiles[i].ProfileID);
                }
                DalFactory.BulkInsert(mDbConnection, "Employees_Locations_Profiles", table);
            }
        }

        /// <summary>
        /// Makes the employee profiles at one location equal the given array. Listed employees get
        /// their profile inserted or changed, and every other row at this location is deleted, so
        /// an empty array clears the location. Each TargetID is an employee id here. Steps run in a
        /// fixed order: create the temp tables, bulk-copy the input, prune missing employees
        /// (logging off only), reconcile, log, then drop the temp tables. Returns one WcfEventLog
        /// per change when logging, otherwise an empty list.
        /// </summary>
        public List<WcfEventLog> UpdateEmployeeProfilesForLocation(int locationId, WcfProfileRelation[] profiles)
        {
            //Insert profiles from view that are not already in the database
            using (DataTable table = new DataTable())
            {
                // Only two columns are staged because the location is the same for every row and
                // is supplied to the SQL as @locationId.
                table.Columns.Add("EmployeeId", typeof(Int32));
                table.Columns.Add("ProfileId", typeof(Int32));

                for (int i = 0; i < profiles.Length; i++)
                {
                    // TargetID is read as the employee id, matching what
                    // GetEmployeeProfilesForLocation returns, so its result can be edited and
                    // passed back here.
                    table.Rows.Add(profiles[i].TargetID, profiles[i].ProfileID);
                }

                // Creates the staging table for the wanted pairs and the log table filled by the
                // MERGE OUTPUT. OldProfileId and NewProfileId are nullable because an insert has
                // no old profile and a delete has no new one.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                " + DalFactory.CREATE_TEMP_TABLE + @"TempEmployeesLocations
                (
                    EmployeeId      int,
                    ProfileId       int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    EmployeeId   int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
                // The bulk copy needs the staging table, so the create command above has to run
                // first on this same connection.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempEmployeesLocations", table);
            }
            //Remove any non-existent employees from the table
            if (mSuppressLogs)
            {
                // Runs only with logging off. Staged employee ids that have no Employees row (LEFT
                // JOIN … IS NULL) are removed so the reconcile step never writes a link for them.
                // With logging on this step is skipped.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations WHERE EmployeeId IN
                (SELECT temp.EmployeeId FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations AS temp
                    LEFT JOIN Employees ON temp.EmployeeId = Employees.Id WHERE Employees.Id IS NULL)", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }

            //Run database update and logging (if logging is required)
            List<WcfEventLog> results;
            // On the MERGE path, one statement inserts, updates and deletes together and reports
            // each change. Providers without MERGE take the three-statement path further down.
            if (DalFactory.SupportsMerge)
            {
                //Run merge database update statement
                int rows;
                // Matches on employee within this location. A row that already holds the wanted
                // profile fails the MATCHED condition, produces no output and is never logged. NOT
                // MATCHED BY SOURCE is limited to @locationId so rows at other locations survive.
                // OUTPUT writes one #TempLog row per change, and COALESCE picks the employee from
                // whichever side exists. Example: wanted {5→2} and existing {5→3, 7→1} give
                // (5,3,2) for the update and (7,1,NULL) for the delete.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                MERGE Employees_Locations_Profiles AS elp
                USING
                (SELECT EmployeeId, ProfileId FROM #TempEmployeesLocations) AS Source
                    ON (elp.EmployeeId = Source.EmployeeId AND elp.LocationId = @locationId)
                    WHEN MATCHED AND elp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (EmployeeId, LocationId, ProfileId)
                    VALUES (Source.EmployeeId, @locationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND elp.locationId = @locationId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.EmployeeId, DELETED.EmployeeId) EmployeeId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                    // ExecuteNonQuery reports the rows the MERGE affected; the count is used only
                    // as the starting capacity of the result list.
                    rows = command.ExecuteNonQuery();
                }

                //perform logging
                if (!mSuppressLogs)
                {
                    // Looked up once because every change in this call is at the same location; it
                    // is written as ParentSourceID on each event.
                    int parentLocationLoggingLocationId = (new LocationTreeDb(mDbConnection)).GetParentLocationLoggingForLocationId(locationId);

                    results = new List<WcfEventLog>(rows);
                    // Turns each #TempLog row into an EventLog row and reads the stored rows back
                    // through OUTPUT INSERTED.*. ParentAffEmpId is the affected employee's home
                    // location. Data joins the old and new profile names with the change symbol
                    // and puts a placeholder on a side that is NULL. For example, a delete of
                    // profile A gives A, the symbol, then the placeholder. The INNER JOIN on
                    // Employees leaves out changes for ids with no Employees row.
                    using (DbCommand command = DalFactory.GetDbCommand(@"
                INSERT INTO EventLog (
                    EventTime,
                    ActionId,
                    LocationSourceID,
                    EmployeeId,
                    AffectedEmployeeId,
                    ParentAffEmpId,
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
                    @locationId,
                    @employeeId,
                    temp.EmployeeId,
                    emp.HomeLocationId,
                    @parentSourceId,
                    @dataType,
                    temp.OldProfileId,
                    temp.NewProfileId,
                    ISNULL(OldProfile.Name, '{}') + @changeSymbol + ISNULL(NewProfile.Name, '{}')
                FROM #TempLog temp
                LEFT JOIN Profiles OldProfile ON OldProfile.Id = temp.OldProfileId
                LEFT JOIN Profiles NewProfile ON NewProfile.Id = temp.NewProfileId
                INNER JOIN Employees emp ON emp.Id = temp.EmployeeId
            ", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, parentLocationLoggingLocationId));
                        // Binds @time, @employeeId, @changeActionId, @dataType and @changeSymbol.
                        // Here @employeeId is the responsible employee; the affected one comes
                        // from temp.EmployeeId.
                        AddLoggingParameters(command);
                        using (DbDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                results.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                            }
                        }
                    }
                }
                else
                {
                    // Logging is off, so nothing is read back, although the MERGE still filled
                    // #TempLog before it is dropped below.
                    results = new List<WcfEventLog>(0);
                }
            }
            else
            {
                //Can't sync insert and update operations in a transaction without using MERGE. Since SqlCE and SQLite MERGE support is not required
                //planned disconnection instead uses an incremental syncing solution.
                //For any database that does not support MERGE the desired functionality is approximated by first updating all existing records,
                //then inserting any records that don't yet exist, and then deleting the remaining records.
                if (!mSuppressLogs)
                {
                    // This path cannot report individual changes, so a logging instance throws
                    // before Employees_Locations_Profiles is touched.
                    throw new NotSupportedException();
                }
                else
                {
                    results = new List<WcfEventLog>(0);
                    // Three statements run in order. The first updates rows at this location for
                    // staged employees, the second inserts staged employees that have no row
                    // there, and the third deletes this location's rows for employees not staged.
                    // Deleting last keeps the rows just inserted, because they are in the staging
                    // table. Unlike MERGE, the update rewrites matching rows even when the profile
                    // is already the same.
                    using (DbCommand command = DalFactory.GetDbCommand(@"
                    UPDATE Employees_Locations_Profiles
                    SET ProfileId = (
                        SELECT ProfileId FROM TempEmployeesLocations 
                        WHERE Employees_Locations_Profiles.EmployeeId = TempEmployeesLocations.EmployeeId
                            AND Employees_Locations_Profiles.LocationId = @locationId)
                    WHERE EXISTS (
                        SELECT 1 FROM TempEmployeesLocations
                        WHERE Employees_Locations_Profiles.EmployeeId = TempEmployeesLocations.EmployeeId
                            AND Employees_Locations_Profiles.LocationId = @locationId);

                    INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId)
                        SELECT EmployeeId, @locationId, ProfileId FROM TempEmployeesLocations
                        WHERE NOT EXISTS (
                            SELECT 1 FROM Employees_Locations_Profiles
                            WHERE Employees_Locations_Profiles.EmployeeId = TempEmployeesLocations.EmployeeId
                                AND Employees_Locations_Profiles.LocationId = @locationId);

                    DELETE FROM Employees_Locations_Profiles
                        WHERE LocationId = @locationId
                            AND NOT EXISTS (
                                SELECT 1 FROM TempEmployeesLocations
                                WHERE Employees_Locations_Profiles.EmployeeId = TempEmployeesLocations.EmployeeId
                                    AND Employees_Locations_Profiles.LocationId = @locationId);
                ", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                        // One command carries all three statements; @locationId is bound once and
                        // used by each of them.
                        command.ExecuteNonQuery();
                    }
                }
            }

            //Drop any temp tables.
            using (DbCommand command = DalFactory.GetDbCommand(@"
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations;
                ", mDbConnection))
            {
                // Drops both temp tables on every path that returns normally, including this
                // fallback where TempLog was created but never written.
                command.ExecuteNonQuery();
            }

            return results;
        }


        /// <summary>
        /// Updates database to match the profiles passed in. Wipes out profiles per location for this employee not supplied in the profiles list.
        /// </summary>
        public List<WcfEventLog> UpdateLocationProfilesForEmployee(int employeeId, List<WcfProfileRelation> profiles)
        {
            // Works like UpdateEmployeeProfilesForLocation with the two sides swapped: the
            // employee is fixed and each TargetID is a location id. Every location link of this
            // employee that is not listed is deleted, so an empty list removes them all. Returns
            // one event per inserted, changed or deleted link when logging, otherwise an empty
            // list.
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("LocationId", typeof(Int32));
                table.Columns.Add("ProfileId", typeof(Int32));

                for (int i = 0; i < profiles.Count; i++)
                {
                    // TargetID is read as the location id, matching what
                    // GetLocationProfilesForEmployee returns.
                    table.Rows.Add(profiles[i].TargetID, profiles[i].ProfileID);
                }
                // Same staging and log tables as the location-centred method, keyed here by
                // LocationId instead of EmployeeId.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                " + DalFactory.CREATE_TEMP_TABLE + @"TempEmployeesLocations
                (
                    LocationId      int,
                    ProfileId       int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    LocationId   int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempEmployeesLocations", table);
            }
            List<WcfEventLog> results;
            if (DalFactory.SupportsMerge)
            {
                //Run merge database update statement
                int rows;
                // Matches on location for this employee. NOT MATCHED BY SOURCE is limited to
                // @employeeId so other employees' links are untouched. Example: wanted {10→2} and
                // existing {10→2, 11→4} leave 10 alone and output (11,4,NULL) for the deleted
                // link.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                MERGE Employees_Locations_Profiles AS elp
                USING
                (SELECT LocationId, ProfileId FROM #TempEmployeesLocations) AS Source
                    ON (elp.LocationId = Source.LocationId AND elp.EmployeeId = @employeeId)
                    WHEN MATCHED AND elp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (EmployeeId, LocationId, ProfileId)
                    VALUES (@employeeId, Source.locationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND elp.EmployeeId = @employeeId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.LocationId, DELETED.LocationId) LocationId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;
            ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                    rows = command.ExecuteNonQuery();
                }

                //perform logging
                if (!mSuppressLogs)
                {
                    // The affected-row count from the MERGE sizes the list only; it does not limit
                    // how many events are read.
                    results = new List<WcfEventLog>(rows);
                    // Home location of the edited employee, written as ParentAffEmpId on every
                    // event; it is fetched once since all changes concern this one employee.
                    int employeeHomeLocationId = (new EmployeeDb(mDbConnection, true)).GetById(employeeId).HomeLocationId;
                    // LocationSourceID is the changed location on each row. @employeeId (the
                    // responsible employee, from AddLoggingParameters) and @affectedEmployeeId
                    // (the edited employee) are separate parameters. ParentSourceID is the
                    // location itself when its type passes the LocationTreeDb filter, otherwise
                    // its direct parent from the closure row at depth 1. A location without such a
                    // row gets NULL. The INNER JOIN on Locations leaves out changes for ids with
                    // no Locations row.
                    using (DbCommand command = DalFactory.GetDbCommand(@"
                    INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        LocationSourceID,
                        EmployeeId,
                        AffectedEmployeeId,
                        ParentAffEmpId,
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
                        temp.locationId,
                        @employeeId,
                        @affectedEmployeeId,
                        @employeeHomeLocationId,
                        CASE
                            WHEN " + LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc") + @" THEN temp.LocationId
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
                ", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@affectedEmployeeId", SqlDbType.Int, employeeId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@employeeHomeLocationId", SqlDbType.Int, employeeHomeLocationId));
                        // AddLoggingParameters adds @employeeId, so this command binds the edited
                        // employee under the separate name @affectedEmployeeId.
                        AddLoggingParameters(command);
                        using (DbDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                results.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                            }
                        }
                    }
                }
                else
                {
                    results = new List<WcfEventLog>(0);
                }
            }
            else
            {
                //Can't sync insert and update operations in a transaction without using MERGE. Since SqlCE and SQLite MERGE support is not required
                //planned disconnection instead uses an incremental syncing solution.
                //For any database that does not support MERGE the desired functionality is approximated by first updating all existing records,
                //then inserting any records that don't yet exist, and then deleting the remaining records.
                if (!mSuppressLogs)
                {
                    // As in the location-centred method, a logging instance stops here before any
                    // row is changed.
                    throw new NotSupportedException();
                }
                else
                {
                    results = new List<WcfEventLog>(0);
                    // Uses the same update, insert, delete order as the location-centred fallback,
                    // with employee and location swapped. Deleting last keeps the rows the insert
                    // just added.
                    using (DbCommand command = DalFactory.GetDbCommand(@"
                    UPDATE Employees_Locations_Profiles
                    SET ProfileId = (
                        SELECT ProfileId FROM TempEmployeesLocations 
                        WHERE Employees_Locations_Profiles.LocationId = TempEmployeesLocations.LocationId
                            AND Employees_Locations_Profiles.EmployeeId = @employeeId)
                    WHERE EXISTS (
                        SELECT 1 FROM TempEmployeesLocations
                        WHERE Employees_Locations_Profiles.LocationId = TempEmployeesLocations.LocationId
                            AND Employees_Locations_Profiles.EmployeeId = @employeeId);

                    INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId)
                        SELECT @employeeId, LocationId, ProfileId FROM TempEmployeesLocations
                        WHERE NOT EXISTS (
                            SELECT 1 FROM Employees_Locations_Profiles
                            WHERE Employees_Locations_Profiles.LocationId = TempEmployeesLocations.LocationId
                                AND Employees_Locations_Profiles.EmployeeId = @employeeId);

                    DELETE FROM Employees_Locations_Profiles
                        WHERE EmployeeId = @employeeId
                            AND NOT EXISTS (
                                SELECT 1 FROM TempEmployeesLocations
                                WHERE Employees_Locations_Profiles.LocationId = TempEmployeesLocations.LocationId
                                    AND Employees_Locations_Profiles.EmployeeId = @employeeId);

                ", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                        command.ExecuteNonQuery();
                    }
                }
            }

            //Drop any temp tables.
            using (DbCommand command = DalFactory.GetDbCommand(@"
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations;
                ", mDbConnection))
            {
                // Both temp tables are dropped before returning, so a later call on the same
                // connection can create them again.
                command.ExecuteNonQuery();
            }
            return results;
        }

        /// <summary>
        /// Reads the whole table with no filter or ordering and maps each row through
        /// ExtractFromDataReader.
        /// </summary>
        public List<WcfProfileToLocation> GetListOfAll()
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT * FROM Employees_Locations_Profiles", mDbConnection))
            {
                List<WcfProfileToLocation> profileByLocationList = new List<WcfProfileToLocation>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        profileByLocationList.Add(ExtractFromDataReader(dr));
                    }
                }
                return profileByLocationList;
            }
        }

        /// <summary>
        /// Returns pairs with TargetID filled from EmployeeId, the shape
        /// UpdateEmployeeProfilesForLocation takes. An empty list means no direct links at the
        /// location.
        /// </summary>
        public List<WcfProfileRelation> GetEmployeeProfilesForLocation(int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT * FROM Employees_Locations_Profiles WHERE LocationId = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                List<WcfProfileRelation> profileByLocationList = new List<WcfProfileRelation>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        profileByLocationList.Add(new WcfProfileRelation() { TargetID = Convert.ToInt32(dr["EmployeeId"]), ProfileID = Convert.ToInt32(dr["ProfileId"]) });
                    }
                }
                return profileByLocationList;
            }
        }

        /// <summary>
        /// Returns pairs with TargetID filled from LocationId, the shape
        /// UpdateLocationProfilesForEmployee takes.
        /// </summary>
        public List<WcfProfileRelation> GetLocationProfilesForEmployee(int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT * FROM Employees_Locations_Profiles WHERE EmployeeId = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                List<WcfProfileRelation> profileByLocationList = new List<WcfProfileRelation>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        profileByLocationList.Add(new WcfProfileRelation() { TargetID = Convert.ToInt32(dr["LocationId"]), ProfileID = Convert.ToInt32(dr["ProfileId"]) });
                    }
                }
                return profileByLocationList;
            }
        }

        void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeActionId", SqlDbType.Int, (int)LogActions.ProfileChanged));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)EventLogDataTypes.Profiles));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
        }

        /// <summary>
        /// Reads columns by name, so the column order of SELECT * does not matter. A NULL in any of
        /// the three would make Convert.ToInt32 throw.
        /// </summary>
        static WcfProfileToLocation ExtractFromDataReader(DbDataReader dr)
        {
            WcfProfileToLocation result = new WcfProfileToLocation()
            {
                OwnerID = Convert.ToInt32(dr["EmployeeId"]),
                LocationID = Convert.ToInt32(dr["LocationId"]),
                ProfileID = Convert.ToInt32(dr["ProfileId"])
            };
            return result;
        }

        /// <summary>
        /// Lists every active location with this employee's direct profile there. The LEFT JOIN
        /// keeps locations with no link, and COALESCE gives them -1 and 'NoAccess'. Values are read
        /// by position (Id, Name, Pid, PName), so the SELECT order must stay as written. The
        /// location id is passed to the picker twice.
        /// </summary>
        public List<ObjectProfilePicker> GetLocationsWithProfilesForEmployee(int employeeId, Action callback)
        {
            using (DbCommand dbComm = DalFactory.GetDbCommand(@"SELECT loc.Id, loc.Name, COALESCE(temp.ProfileId,-1) AS Pid, COALESCE(temp.Name, 'NoAccess') AS PName FROM Locations loc
LEFT JOIN
(SELECT LocationId, ProfileId, p.Name FROM Employees_Locations_Profiles elp INNER JOIN Profiles p ON elp.ProfileId = p.Id
WHERE elp.EmployeeId = @employeeId) temp
ON temp.LocationId = loc.ID
WHERE loc.Deactivated = 0", mDbConnection))
            {
                dbComm.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                List<ObjectProfilePicker> locationsWithProfile = new List<ObjectProfilePicker>();

                using (DbDataReader dr = dbComm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        locationsWithProfile.Add(new ObjectProfilePicker(
                                                    Convert.ToInt32(dr[0]),
                                                    Convert.ToString(dr[1]),
                                                    Convert.ToInt32(dr[0]),
                                                    new NameId(Convert.ToInt32(dr[2]), Convert.ToString(dr[3])),
                                                    callback,
                                                    HotLinkTargetTypes.LocationsTab
                                            ));
                    }
                }
                return locationsWithProfile;
            }
        }

        /// <summary>
        /// Builds one picker per active location for treeEmployeeId. Each picker holds the direct
        /// profile, the profiles viewEmployeeId may grant there, whether the viewer can see the
        /// location, and the profiles inherited from ancestor locations and groups. The first
        /// SELECT gives detail rows, one per grantable profile. The UNION ALL part gives
        /// inheritance rows with a NULL name. ORDER BY Depth, ParentID, LocationID places rows of
        /// the same depth-1 location next to each other, which the reader loop relies on.
        /// </summary>
        public List<LocationTreeProfilePicker> GetLocationsTreeProfilePickerForEmployee(int treeEmployeeId, int viewEmployeeId, Action isChangedCallback)
        {
            //Define readability shortcuts for constants.
            string[] constParams =
            {
                EventLog.ROOT_LOCATION_ID.ToString()    // 0 Root node ID
                ,@"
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
     WHERE eg.EmployeeId = @viewingEmployeeId)"     // 1 Profiles held by the viewing employee at each location
                ,QueryStrings.PermissionSubQuery(Permissions.View)    // 2 Can view location permission level
                ,EventLog.ROOT_LOCATION_ID.ToString()     // 3 Needed to include root node in results
                ,"-1"  // 4 Excluded location type: no type is moveable any more, so nothing is excluded
                ,EventLog.ROOT_LOCATION_ID.ToString()     // 5 Used in depth joins, integer literal
                ,EventLog.ROOT_LOCATION_ID.ToString()     // 6 Needed to include root node in results
            };

            // string.Format fills {0} to {6} from constParams in order; the text at index 1 is
            // pasted in verbatim, so any literal brace in the SQL would have to be doubled.
            // Placeholder {4} is compared with LocationType and, per its note, excludes nothing.
            using (DbCommand dbComm = DalFactory.GetDbCommand(string.Format(@"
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
	/* Gets the direct assigned profile for an employee at a location */
	SELECT
	  LocationId
	  ,ProfileId
	  ,p.Name
	FROM Employees_Locations_Profiles elp INNER JOIN Profiles p ON elp.ProfileId = p.Id
    WHERE elp.EmployeeId = @targetEmployeeId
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
  INNER JOIN LocationsClosure depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {5}
  INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors */
  SELECT
	 tree.Descendant
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Locations loc ON loc.Id = elp.LocationId
    INNER JOIN Profiles P ON elp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND elp.EmployeeId = @targetEmployeeId

  UNION

  /* Get inherited profiles from groups  */
  SELECT
    tree.Descendant
	,P.Id
	,P.Name
	,G.Id
	,G.Name
	,1
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
	INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
	INNER JOIN Groups G ON eg.GroupId = G.Id
	INNER JOIN Profiles p ON p.ID = glp.ProfileId
  WHERE eg.EmployeeId = @targetEmployeeId
  ) inherited ON inherited.Descendant = tree.Descendant
  WHERE (tree.Depth = 1 OR tree.Descendant = {6})

ORDER BY Depth, ParentID, LocationID",
                constParams),
                mDbConnection))
            {
                // @targetEmployeeId drives the direct and inherited profile columns;
                // @viewingEmployeeId drives the held-profile subquery behind the grantable list.
                dbComm.Parameters.Add(DalFactory.GetDbParameter("@targetEmployeeId", SqlDbType.Int, treeEmployeeId));
                dbComm.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewEmployeeId));
                List<LocationTreeProfilePicker> pickers = new List<LocationTreeProfilePicker>();

                using (DbDataReader dr = dbComm.ExecuteReader())
                {
                    // Holds the state for folding consecutive rows of one location: the picker
                    // built from its first detail row, its visibility, and the grantable and
                    // inherited lists being collected. The initial -1 stands for no location yet.
                    int currentLocationId = -1;
                    bool foundLocation = false;
                    bool isVisible = false;
                    List<NameId> grantableProfiles = new List<NameId>();
                    List<InheritedProfileDisplay> inheritedProfiles = new List<InheritedProfileDisplay>();

                    LocationTreeProfilePicker currentPicker = null;

                    while (dr.Read())
                    {
                        int locationId = Convert.ToInt32(dr[0]);
                        // A new id closes the previous location. That location is emitted only if
                        // a detail row was seen for it, so a location that produced only
                        // inheritance rows yields no picker.
                        if (locationId != currentLocationId)
                        {
                            //found a new location, need to reset state including whether a corresponding direct location info was found for this location
                            if (foundLocation)
                            {
                                //locationId changed, add old value to the list
                                pickers.Add(currentPicker);
                                currentPicker.GrantableProfiles = grantableProfiles;
                                currentPicker.InheritedProfiles = inheritedProfiles;
                                // A picker is enabled when the employee holds a direct profile
                                // there or inherits one; otherwise it follows the viewer's
                                // visibility. Example: selected id -1, no inherited profiles and
                                // visibility 0 give Enabled false.
                                if (currentPicker.SelectedProfile.Id != -1 || currentPicker.InheritedProfiles.Count > 0)
                                {
                                    currentPicker.Enabled = true;
                                }
                                else
                                {
                                    currentPicker.Enabled = isVisible;
                                }
                            }
                            // Each location's grantable list starts with a -1 Clear entry, the
                            // same -1 that marks no direct profile, so the picker always offers
                            // removing the link.
                            grantableProfiles = new List<NameId>() { new NameId(-1, "(" + GUIStrings.Clear + ")") };
                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            currentLocationId = locationId;
                            foundLocation = false;
                        }

                        //records with DBNull location name are inherited profiles only queries to get inherited profile information -- ignore location info and move along
                        if (!foundLocation && !Convert.IsDBNull(dr[2]))
                        {
                            foundLocation = true;
                            currentPicker = new LocationTreeProfilePicker(
                                locationId,
                                Convert.ToString(dr[2]),
                                (LocationTypes)Convert.ToInt32(dr[3]),
                                Convert.ToInt32(dr[1]),
                                new NameId(
                                    Convert.ToInt32(dr[4]),
                                    Convert.ToString(dr[5])),
                                isChangedCallback,
                                null);
                            // IsLocationVisible is wrapped in COALESCE(…, 0) in the first SELECT,
                            // so a detail row never gives NULL here.
                            isVisible = Convert.ToBoolean(dr[8]);
                        }
                        // The grantable columns are NULL on every inheritance row and on detail
                        // rows where the joins found no grantable profile.
                        if (!Convert.IsDBNull(dr[6]))
                        {
                            grantableProfiles.Add(new NameId(
                                Convert.ToInt32(dr[6]),
                                Convert.ToString(dr[7])));
                        }
                        // Columns 9 to 13 are NULL on every detail row, so only inheritance rows
                        // add here; column 13 is 0 for an ancestor-location source and 1 for a
                        // group source.
                        if (!Convert.IsDBNull(dr[9]))
                        {
                            inheritedProfiles.Add(new InheritedProfileDisplay(Convert.ToInt32(dr[9]), Convert.ToString(dr[10]), Convert.ToInt32(dr[11]), Convert.ToString(dr[12]), Convert.ToBoolean(dr[13])));
                        }
                    }
                    // The last location has no following id change, so it is closed here with the
                    // same rule as inside the loop.
                    if (foundLocation)
                    {
                        pickers.Add(currentPicker);
                        currentPicker.GrantableProfiles = grantableProfiles;
                        currentPicker.InheritedProfiles = inheritedProfiles;
                        if (currentPicker.SelectedProfile.Id != -1 || currentPicker.InheritedProfiles.Count > 0)
                        {
                            currentPicker.Enabled = true;
                        }
                        else
                        {
                            currentPicker.Enabled = isVisible;
                        }
                    }
                }
                return pickers;
            }
        }

        /// <summary>
        /// Builds one picker per active employee at the given location. Each picker holds the
        /// employee's direct profile there, profiles inherited from ancestor locations or groups,
        /// and whether the viewer can see the employee's home location. The grantable list is
        /// computed once for the viewer at this location, and the same List instance is assigned to
        /// every returned picker. Employees with no visibility, no direct profile and nothing
        /// inherited are left out.
        /// </summary>
        public List<ObjectProfilePicker> GetEmployeesProfilePickerForLocation(int locationId, int viewEmployeeId, Action isChangedCallback)
        {
            List<NameId> grantableProfiles = new ProfilesGrantingDb(mDbConnection).GetProfilesGrantableByEmployeeAtLocation(viewEmployeeId, locationId);
            // Follows the same two-part layout as the location tree query: detail rows carry the
            // employee's name and inheritance rows carry a NULL name, ordered by empId so each
            // employee's rows are adjacent. Visibility is checked at HomeLocationID. Ancestor
            // inheritance excludes the location itself (Ancestor <> Descendant), while the group
            // branch also includes groups linked at the location itself.
            using (DbCommand dbComm = DalFactory.GetDbCommand(@"
SELECT
   emp.ID as empId
  ,emp.DisplayName
  ,emp.HomeLocationID
  ,COALESCE(temp.ProfileId,-1) AS ElpSelectedProfileid
  ,COALESCE(temp.Name, '') AS ElpSelectedProfileName
  ,COALESCE(viewPermission.IsVisible, 0) AS IsEmployeeVisible
  ,CAST(NULL AS int) AS InheritedProfileId
  ,CAST(NULL AS nvarchar) AS InheritedProfileName
  ,CAST(NULL AS int) AS InheritedSourceId
  ,CAST(NULL AS nvarchar) AS InheritedSourceName
  ,CAST(NULL AS int) AS InheritedSourceIsGroup
FROM Employees emp
  LEFT JOIN
    (
	/* Gets the direct assigned profile for employees at the location */
	SELECT
	  EmployeeId
	  ,ProfileId
	  ,p.Name
	FROM Employees_Locations_Profiles elp INNER JOIN Profiles p ON elp.ProfileId = p.Id
    WHERE elp.LocationId = @targetLocationId
    ) temp ON temp.EmployeeId = emp.ID

  LEFT JOIN
" + QueryStrings.PermissionSubQuery(Permissions.View) + @" viewPermission ON viewPermission.Descendant = emp.HomeLocationID
WHERE emp.Deactivated = 0

  UNION ALL

/* Get inherited profiles at each location
   Include null placeholder columns to line up with info selected in top query
 */
SELECT
   emp.ID
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS int) AS ElpSelectedProfileid
  ,CAST(NULL AS nvarchar) AS ElpSelectedProfileName
  ,CAST(NULL AS int) AS IsEmployeeVisible
  ,inherited.ProfileId
  ,inherited.ProfileName
  ,inherited.SourceId
  ,inherited.SourceName
  ,inherited.SourceIsGroup
FROM Employees emp
  
 INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors */
  SELECT
	 elp.EmployeeId
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Locations loc ON loc.Id = elp.LocationId
    INNER JOIN Profiles P ON elp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND tree.Descendant = @targetLocationId

  UNION

  /* Get inherited profiles from groups  */
  SELECT
    eg.EmployeeId
	,P.Id
	,P.Name
	,G.Id
	,G.Name
	,1
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
	INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
	INNER JOIN Groups G ON eg.GroupId = G.Id
	INNER JOIN Profiles p ON p.ID = glp.ProfileId
  WHERE tree.Descendant = @targetLocationId
  ) inherited ON inherited.EmployeeId = emp.ID
WHERE emp.Deactivated = 0
ORDER BY empId", mDbConnection))
            {
                dbComm.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));
                dbComm.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewEmployeeId));
                List<ObjectProfilePicker> pickers = new List<ObjectProfilePicker>();

                using (DbDataReader dr = dbComm.ExecuteReader())
                {
                    // Fold state per employee. Unlike the location tree reader, grantable profiles
                    // are not gathered from rows here, since one shared list is used.
                    int currentEmployeeId = -1;
                    bool foundEmployee = false;
                    bool isVisible = false;
                    List<InheritedProfileDisplay> inheritedProfiles = new List<InheritedProfileDisplay>();

                    ObjectProfilePicker currentPicker = null;

                    while (dr.Read())
                    {
                        int empId = Convert.ToInt32(dr[0]);
                        // Closing an employee also applies the filter. A picker is kept only if
                        // the employee is visible, has a direct profile or inherits something.
                        // Example: visibility 0, selected id -1 and no inherited profiles drop the
                        // employee.
                        if (empId != currentEmployeeId)
                        {
                            //found a new employee, need to reset state including whether a corresponding employee info was found for this
                            if (foundEmployee)
                            {
                                //empId changed, add old value to the list but only if the profile isn't completely clear
                                if (isVisible || currentPicker.SelectedProfile.Id != -1 || inheritedProfiles.Count > 0)
                                {
                                    currentPicker.GrantableProfiles = grantableProfiles;
                                    currentPicker.SetInheritedProfiles(inheritedProfiles);
                                    pickers.Add(currentPicker);
                                }
                            }
                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            currentEmployeeId = empId;
                            foundEmployee = false;
                        }

                        //records with DBNull employee name are inherited profiles only queries to get inherited profile information -- ignore location info and move along
                        if (!foundEmployee && !Convert.IsDBNull(dr[1]))
                        {
                            // The first detail row builds the picker. Columns are read by
                            // position: 2 home location, 3 and 4 selected profile, 5 visibility
                            // (COALESCEd to 0 in SQL).
                            foundEmployee = true;
                            currentPicker = new ObjectProfilePicker(
                                empId,
                                Convert.ToString(dr[1]),
                                Convert.ToInt32(dr[2]),
                                new NameId(
                                    Convert.ToInt32(dr[3]),
                                    Convert.ToString(dr[4])),
                                isChangedCallback,
                                HotLinkTargetTypes.EmployeesTab);
                            isVisible = Convert.ToBoolean(dr[5]);
                        }
                        // Only inheritance rows have a non-NULL column 6; column 10 is 0 for an
                        // ancestor-location source and 1 for a group source.
                        if (!Convert.IsDBNull(dr[6]))
                        {
                            inheritedProfiles.Add(new InheritedProfileDisplay(Convert.ToInt32(dr[6]), Convert.ToString(dr[7]), Convert.ToInt32(dr[8]), Convert.ToString(dr[9]), Convert.ToBoolean(dr[10])));
                        }
                    }
                    // The last employee has no following id change, so the same keep-or-drop rule
                    // is applied here.
                    if (foundEmployee)
                    {
                        if (isVisible || currentPicker.SelectedProfile.Id != -1 || inheritedProfiles.Count > 0)
                        {
                            currentPicker.GrantableProfiles = grantableProfiles;
                            currentPicker.SetInheritedProfiles(inheritedProfiles);
                            pickers.Add(currentPicker);
                        }
                    }
                }
                return pickers;
            }
        }
    }
}
