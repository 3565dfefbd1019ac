/*
 * Reads and writes battery rows in the Batteries table through one shared connection, turning each
 * WcfBattery into SQL parameters or DataTable rows and each result row back into a WcfBattery.
 * Single-row inserts and updates share one parameter builder, while list inserts and the
 * per-location sync both load a DataTable and hand it to DalFactory.BulkInsert. The sync path must
 * run in order: create a temp table, bulk load it, merge it into Batteries, then drop it. Every
 * read maps rows through one static extractor, so all queries return the same shape of object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlDatabase.Update
{
    public class BatteryDb : IDbUpdater<WcfBattery>, IDbUpdaterBulk<WcfBattery>
    {
        /// <summary>
        /// Shared by every command in the class; no method here opens or closes it, so each
        /// statement runs on the connection exactly as the constructor received it.
        /// </summary>
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// Width of the SerialNumber column in the temp table built by
        /// UpdateBatteryStatesForLocation.
        /// </summary>
        public const int SERIAL_NUMBER_LENGTH = 15;

        public BatteryDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfBattery battery)
        {
            // Column list and VALUES list are matched by position, and each @name must match a
            // parameter created in AddParameters.
            using (var command = DalFactory.GetDbCommand($@"INSERT INTO Batteries
            (
                SerialNumber,
                Slot,
                UpsSlot,
                LocationID,
                ChargeLevel,
                ChargeCapacity,
                BatteryState,
                LastUpdatedTime,
                ManufacturingDate,
                TemperatureDegF
            )
            VALUES
            (
                @serialNumber,
                @slot,
                @upsSlot,
                @locationId,
                @chargeLevel,
                @chargeCapacity,
                @batteryState,
                @lastUpdatedTime,
                @manufacturingDate,
                @temperatureDegF
            )", mDbConnection))
            {
                // AddParameters also adds @serialNumber, which this INSERT uses as the new row's
                // key.
                AddParameters(command, battery);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds an in-memory table whose column names mirror Batteries, so the same loader serves
        /// both the real table and the temp table used during a location sync.
        /// </summary>
        private void BulkInsert(IEnumerable<WcfBattery> batteries, string tableTarget)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("SerialNumber", typeof(string));
                dt.Columns.Add("Slot", typeof(int));
                dt.Columns.Add("UpsSlot", typeof(bool));
                dt.Columns.Add("LocationID", typeof(int));
                dt.Columns.Add("ChargeLevel", typeof(int));
                dt.Columns.Add("ChargeCapacity", typeof(int));
                dt.Columns.Add("BatteryState", typeof(int));
                dt.Columns.Add("LastUpdatedTime", typeof(DateTime));
                dt.Columns.Add("ManufacturingDate", typeof(DateTime));
                dt.Columns.Add("TemperatureDegF", typeof(double));

                foreach (WcfBattery battery in batteries)
                {
                    // Rows.Add fills values by position, so this argument order must follow the
                    // column order declared above; the enum is cast to int to match the int
                    // column.
                    dt.Rows.Add(battery.SerialNumber, battery.Slot, battery.UpsSlot, battery.LocationId, battery.ChargeLevel, battery.ChargeCapacity, (int)battery.BatteryState,
                        battery.LastUpdatedTime, battery.ManufacturingDate, battery.TemperatureDegF);
                }
                    
                // An empty battery list still reaches this call with a table of zero rows.
                DalFactory.BulkInsert(mDbConnection, tableTarget, dt);
            }
        }

        public void Add(List<WcfBattery> batteries)
        {
            // Bulk path for lists, instead of one INSERT per battery as in Add(WcfBattery).
            BulkInsert(batteries, "Batteries");
        }

        public void Update(WcfBattery battery)
        {
            // The serial number is used only in WHERE, so this statement cannot change a battery's
            // serial number; when no row matches, zero rows are affected, no error is raised and
            // the count is discarded.
            using (var command = DalFactory.GetDbCommand(@"UPDATE Batteries
            SET
                Slot = @slot,
                UpsSlot = @upsSlot,
                LocationID = @locationId,
                ChargeLevel = @chargeLevel,
                ChargeCapacity = @chargeCapacity,
                BatteryState = @batteryState,
                LastUpdatedTime = @lastUpdatedTime,
                ManufacturingDate = @manufacturingDate,
                TemperatureDegF = @temperatureDegF
                    
            WHERE Batteries.SerialNumber = @serialNumber", mDbConnection))
            {
                AddParameters(command, battery);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds all ten parameters. Delete and the read methods do not call this and add only the
        /// one parameter they need.
        /// </summary>
        private void AddParameters(DbCommand command, WcfBattery battery)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.VarChar, battery.SerialNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@slot", SqlDbType.Int, battery.Slot));
            command.Parameters.Add(DalFactory.GetDbParameter("@upsSlot", SqlDbType.Bit, battery.UpsSlot));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, battery.LocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@chargeLevel", SqlDbType.Int, battery.ChargeLevel));
            command.Parameters.Add(DalFactory.GetDbParameter("@chargeCapacity", SqlDbType.Int, battery.ChargeCapacity));
            // The enum is stored as its integer value; ExtractFromDataReader casts it back.
            command.Parameters.Add(DalFactory.GetDbParameter("@batteryState", SqlDbType.Int, (int)battery.BatteryState));
            command.Parameters.Add(DalFactory.GetDbParameter("@lastUpdatedTime", SqlDbType.DateTime, battery.LastUpdatedTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@manufacturingDate", SqlDbType.DateTime, battery.ManufacturingDate));
            command.Parameters.Add(DalFactory.GetDbParameter("@temperatureDegF", SqlDbType.Float, battery.TemperatureDegF));
        }

        public void Delete(WcfBattery battery)
        {
            // Removes every row with this serial number; a battery that is not stored affects
            // nothing, and nothing is reported.
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Batteries WHERE Batteries.SerialNumber = @serialNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.VarChar, battery.SerialNumber));

                command.ExecuteNonQuery();
            }
        }

        public void DeleteAll()
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Batteries", mDbConnection))
            {
                command.ExecuteNonQuery();
            }
        }

        public WcfBattery GetBySerialNumber(string serialNumber)
        {
            // Only the first row read is returned; if several rows share the serial number, the
            // others are ignored.
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM Batteries WHERE SerialNumber = @serialNumber", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.VarChar, serialNumber));

                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return ExtractFromDataReader(dr);
                    }
                    else
                    {
                        // A null result means no row has this serial number; callers have to check
                        // for it.
                        return null;
                    }
                }
            }
        }

        public List<WcfBattery> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM Batteries", mDbConnection))
            using (var dr = command.ExecuteReader())
            {
                List<WcfBattery> batteries = new List<WcfBattery>();

                while (dr.Read())
                {
                    batteries.Add(ExtractFromDataReader(dr));
                }

                return batteries;
            }
        }

        public List<WcfBattery> GetListOfAllForLocation(int locationId)
        {
            // The filter only tests LocationId, so disconnected batteries at the location are
            // included, unlike GetListOfAllConnectedForLocation.
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM Batteries WHERE LocationId = @locationId ", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                using (var dr = command.ExecuteReader())
                {
                    List<WcfBattery> batteries = new List<WcfBattery>();

                    while (dr.Read())
                    {
                        batteries.Add(ExtractFromDataReader(dr));
                    }

                    return batteries;
                }
            }
        }

        public List<WcfBattery> GetListOfAllConnectedForLocation(int locationId)
        {
            // The Disconnected state is written into the SQL text as its integer literal instead
            // of being passed as a parameter; only the location is a parameter.
            using (var command = DalFactory.GetDbCommand($@"SELECT * FROM Batteries WHERE LocationId = @locationId AND BatteryState <> {(int)BatteryState.Disconnected}", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                using (var dr = command.ExecuteReader())
                {
                    List<WcfBattery> batteries = new List<WcfBattery>();

                    while (dr.Read())
                    {
                        batteries.Add(ExtractFromDataReader(dr));
                    }

                    return batteries;
                }
            }
        }

        /// <summary>
        /// Syncs the stored batteries of one location with a fresh list of statuses. Example for
        /// location 3 with stored A(loc 3), B(loc 3) and C(loc 5), and a list holding A and D: A is
        /// overwritten, D is inserted, B is marked Disconnected and C is left unchanged because it
        /// belongs to another location.
        /// </summary>
        public void UpdateBatteryStatesForLocation(int locationId, List<WcfBattery> batteryStatuses)
        {
            string tempTableName;

            // Create Temp Table
            using (var command = DalFactory.GetDbCommand($@"
                {DalFactory.CREATE_TEMP_TABLE}TempBatteries
                (
                    SerialNumber		{DalFactory.CHAR_CI(SERIAL_NUMBER_LENGTH)},
	                Slot				int,
                    UpsSlot				bit,
	                LocationID			int,
	                ChargeLevel			int,
	                ChargeCapacity		int,
	                BatteryState		int,
	                LastUpdatedTime		datetime,
                    ManufacturingDate   datetime,
                    TemperatureDegF     float
                );
            ", mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            // The temp table's name is rebuilt from the same prefix used in the CREATE, so
            // BulkInsert and the DROP both target the table created above.
            tempTableName = DalFactory.TEMP_TABLE_PREFIX + "TempBatteries";

            // Insert data into Temp Table
            BulkInsert(batteryStatuses, tempTableName);

            // The whole sync needs MERGE; without it a NotSupportedException is thrown after the
            // temp table has been created and loaded.
            if (DalFactory.SupportsMerge)
            {
                // Merge data from Temp into Final
                using (var command = DalFactory.GetDbCommand($@"
                MERGE Batteries AS bats
                USING
                (SELECT * FROM #TempBatteries) AS Source
                    ON (bats.SerialNumber = Source.SerialNumber)
                    WHEN MATCHED THEN
                    UPDATE SET 
                        Slot = Source.Slot,
                        UpsSlot = Source.UpsSlot,
                        LocationID = Source.LocationID,
                        ChargeLevel = Source.ChargeLevel,
                        ChargeCapacity = Source.ChargeCapacity,
                        BatteryState = Source.BatteryState,
                        LastUpdatedTime = Source.LastUpdatedTime,
                        ManufacturingDate = Source.ManufacturingDate,
                        TemperatureDegF = Source.TemperatureDegF
                    
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (SerialNumber, Slot, UpsSlot, LocationID, ChargeLevel, ChargeCapacity, BatteryState, LastUpdatedTime, ManufacturingDate, TemperatureDegF)
                    VALUES (Source.SerialNumber, Source.Slot, Source.UpsSlot, Source.LocationID, Source.ChargeLevel, Source.ChargeCapacity, Source.BatteryState, Source.LastUpdatedTime, Source.ManufacturingDate, Source.TemperatureDegF)
                    
                    WHEN NOT MATCHED BY SOURCE AND bats.LocationID = @locationId THEN
                    UPDATE SET BatteryState = {(int)BatteryState.Disconnected};", mDbConnection))
                {
                    // @locationId limits the "not matched by source" branch, so batteries that are
                    // absent from the list are only marked Disconnected at this location.
                    command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                    command.ExecuteNonQuery();
                }
            }
            else
            {
                throw new NotSupportedException("to do");
            }

            // Drop Temp Table
            using (var command = DalFactory.GetDbCommand(
                $"DROP TABLE {DalFactory.TEMP_TABLE_PREFIX}TempBatteries;"
                , mDbConnection))
            {
                // Drops the temp table so that a later call can create it again under the same
                // name.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Maps the current reader row to a new WcfBattery by column name. A NULL in any numeric,
        /// bit or date column makes its Convert call throw, so every column is expected to hold a
        /// value.
        /// </summary>
        static WcfBattery ExtractFromDataReader(DbDataReader dr)
        {
            WcfBattery battery = new WcfBattery();

            battery.SerialNumber = Convert.ToString(dr["SerialNumber"]);
            battery.Slot = Convert.ToInt32(dr["Slot"]);
            battery.UpsSlot = Convert.ToBoolean(dr["UpsSlot"]);
            battery.LocationId = Convert.ToInt32(dr["LocationId"]);
            battery.ChargeLevel = Convert.ToInt32(dr["ChargeLevel"]);
            battery.ChargeCapacity = Convert.ToInt32(dr["ChargeCapacity"]);
            // The stored integer is cast straight back to the enum, with no check that it names a
            // defined state.
            battery.BatteryState = (BatteryState)Convert.ToInt32(dr["BatteryState"]);
            battery.LastUpdatedTime = Convert.ToDateTime(dr["LastUpdatedTime"]);
            battery.ManufacturingDate = Convert.ToDateTime(dr["ManufacturingDate"]);
            battery.TemperatureDegF = Convert.ToDouble(dr["TemperatureDegF"]);

            return battery;
        }
    }
}
