using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Employees and their Badges rows: one permanent badge (Temporary = 0) and one
    /// temporary badge (Temporary = 1) per employee.
    /// </summary>
    public class EmployeeDb : IDbUpdater<WcfEmployee>, IDbUpdaterBulk<WcfEmployee>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        private readonly LogInfo mLogInfo;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new employees.
        /// </summary>
        public EmployeeDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// For the service database; changes made for other objects are logged under logInfo.
        /// </summary>
        public EmployeeDb(LogInfo logInfo) : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        #region Writing

        public void Add(WcfEmployee employee)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO Employees
            (
                " + (mUseDbIdentity ? string.Empty : "ID, ") + @"Deactivated, LastName, FirstName, MiddleInitial, Title, DisplayName,
                CustomerID, UserName, HomeLocationID, ShiftID, ImageUpdated, Email, CellPhone, Carrier, Language
            )
            " + (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (
                " + (mUseDbIdentity ? string.Empty : "@id, ") + @"@deactivated, @lastName, @firstName, @middleInitial, @title, @displayName,
                @customerId, @userName, @homeLocationId, @shiftId, @imageUpdated, @email, @cellPhone, @carrier, @language
            );
            " + (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, employee);
                if (mUseDbIdentity)
                {
                    employee.Id = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
            WriteBadges(employee);
        }

        /// <summary>
        /// Writes the employees with their own IDs.
        /// </summary>
        public void Add(List<WcfEmployee> employees)
        {
            var db = new EmployeeDb(mDbConnection, false);
            employees.ForEach(db.Add);
        }

        /// <summary>
        /// Writes every field and replaces both badges.
        /// </summary>
        public void Update(WcfEmployee employee)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE Employees SET
                Deactivated = @deactivated,
                LastName = @lastName,
                FirstName = @firstName,
                MiddleInitial = @middleInitial,
                Title = @title,
                DisplayName = @displayName,
                CustomerID = @customerId,
                UserName = @userName,
                HomeLocationID = @homeLocationId,
                ShiftID = @shiftId,
                ImageUpdated = @imageUpdated,
                Email = @email,
                CellPhone = @cellPhone,
                Carrier = @carrier,
                Language = @language
            WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, employee);
                command.ExecuteNonQuery();
            }
            WriteBadges(employee);
        }

        /// <summary>
        /// Marks the employee deactivated and removes both badges, so the badges can be reused.
        /// </summary>
        public void Deactivate(WcfEmployee employee)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE Employees SET Deactivated = 1 WHERE ID = @id;
                DELETE FROM Badges WHERE EmployeeId = @id;", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, employee.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the badge values from other employees, so this employee can take them.
        /// </summary>
        public void ClearBadgesNotAssignedToUser(int employeeId, string badge, string temporaryBadge)
        {
            foreach (string value in new[] { badge, temporaryBadge }.Where(b => b != null))
            {
                using (var command = DalFactory.GetDbCommand("DELETE FROM Badges WHERE Badge = @badge AND EmployeeId <> @id", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@badge", SqlDbType.NVarChar, value));
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, employeeId));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the customer id and user name from other employees, so this employee can take
        /// them.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToUser(int employeeId, string customerId, string userName)
        {
            UniqueFieldHelper.ClearOthers(mDbConnection, "Employees", "CustomerID", customerId, employeeId);
            UniqueFieldHelper.ClearOthers(mDbConnection, "Employees", "UserName", userName, employeeId);
        }

        /// <summary>
        /// Moves every employee homed at fromLocationId to toLocationId. With a LogInfo, the events
        /// are written and returned.
        /// </summary>
        public List<WcfEventLog> MigrateEmployeeHomeLocations(int fromLocationId, int toLocationId)
        {
            var logs = new List<WcfEventLog>();
            if (mLogInfo != null)
            {
                var getter = new WcfEmployeeGetter(mDbConnection);
                var eventLogDb = new EventLogDb(mDbConnection, mUseDbIdentity);
                foreach (var employee in GetListOfAll().Where(e => e.HomeLocationId == fromLocationId))
                {
                    var previous = getter.GetByPrimaryKey(employee.Id);
                    employee.HomeLocationId = toLocationId;
                    var events = EmployeeChangeLogger.LogChanges(employee, previous, mLogInfo);
                    events.ForEach(eventLogDb.AddEventLog);
                    logs.AddRange(events);
                }
            }
            using (var command = DalFactory.GetDbCommand("UPDATE Employees SET HomeLocationID = @to WHERE HomeLocationID = @from", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@from", SqlDbType.Int, fromLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@to", SqlDbType.Int, toLocationId));
                command.ExecuteNonQuery();
            }
            return logs;
        }

        private void WriteBadges(WcfEmployee employee)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Badges WHERE EmployeeId = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, employee.Id));
                command.ExecuteNonQuery();
            }
            if (!string.IsNullOrEmpty(employee.Badge))
            {
                AddBadge(employee.Id, false, employee.Badge, null);
            }
            if (!string.IsNullOrEmpty(employee.TemporaryBadge?.Badge))
            {
                AddBadge(employee.Id, true, employee.TemporaryBadge.Badge, employee.TemporaryBadge.EndTime);
            }
        }

        private void AddBadge(int employeeId, bool temporary, string badge, DateTime? endTime)
        {
            using (var command = DalFactory.GetDbCommand("INSERT INTO Badges (EmployeeId, Temporary, Badge, EndTime) VALUES (@id, @temporary, @badge, @endTime)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@temporary", SqlDbType.Bit, temporary));
                command.Parameters.Add(DalFactory.GetDbParameter("@badge", SqlDbType.NVarChar, badge));
                command.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, endTime));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Optional text columns are stored as NULL when empty, so the unique indexes only see
        /// real values.
        /// </summary>
        private static void AddParameters(DbCommand command, WcfEmployee employee)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, employee.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, employee.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@lastName", SqlDbType.NVarChar, employee.LastName ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@firstName", SqlDbType.NVarChar, employee.FirstName ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@middleInitial", SqlDbType.NVarChar, employee.MiddleInitial ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@title", SqlDbType.NVarChar, employee.Title ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@displayName", SqlDbType.NVarChar, employee.DisplayName ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, NullIfEmpty(employee.CustomerId)));
            command.Parameters.Add(DalFactory.GetDbParameter("@userName", SqlDbType.NVarChar, NullIfEmpty(employee.UserName)));
            command.Parameters.Add(DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, employee.HomeLocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@shiftId", SqlDbType.Int, employee.ShiftId));
            command.Parameters.Add(DalFactory.GetDbParameter("@imageUpdated", SqlDbType.DateTime, employee.ImageUpdated));
            command.Parameters.Add(DalFactory.GetDbParameter("@email", SqlDbType.NVarChar, NullIfEmpty(employee.Email)));
            command.Parameters.Add(DalFactory.GetDbParameter("@cellPhone", SqlDbType.NVarChar, NullIfEmpty(employee.CellPhone)));
            command.Parameters.Add(DalFactory.GetDbParameter("@carrier", SqlDbType.Int, employee.Carrier));
            command.Parameters.Add(DalFactory.GetDbParameter("@language", SqlDbType.Int, (int?)employee.Language));
        }

        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        #endregion Writing

        #region Reading

        public WcfEmployee GetById(int id)
        {
            return new WcfEmployeeGetter(mDbConnection).GetByPrimaryKey(id);
        }

        public List<WcfEmployee> GetListOfAll()
        {
            return new WcfEmployeeGetter(mDbConnection).GetAll();
        }

        /// <summary>
        /// The employee holding the badge, permanent or temporary, expired or not; null if none.
        /// </summary>
        public WcfEmployee GetByBadge(string badge)
        {
            int id = GetId("SELECT EmployeeId FROM Badges WHERE Badge = @value", badge);
            return id == -1 ? null : GetById(id);
        }

        /// <summary>
        /// -1 when no employee has the user name.
        /// </summary>
        public int GetIdForUserName(string userName)
        {
            return GetId("SELECT ID FROM Employees WHERE UserName = @value", userName);
        }

        /// <summary>
        /// -1 when no employee has the customer id.
        /// </summary>
        public int GetIdForCustomerId(string customerId)
        {
            return GetId("SELECT ID FROM Employees WHERE CustomerID = @value", customerId);
        }

        private int GetId(string query, string value)
        {
            if (value == null)
            {
                return -1;
            }
            using (var command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@value", SqlDbType.NVarChar, value));
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? -1 : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Active employees who can log in to the admin client and whose profile at the root
        /// location allows EditProfiles.
        /// </summary>
        public List<int> GetActiveEmployeeIdsWhoCanEditProfiles()
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT DISTINCT e.ID FROM Employees e
                INNER JOIN EmployeeAccess ea ON ea.EmployeeID = e.ID
                INNER JOIN Employees_Locations_Profiles elp ON elp.EmployeeId = e.ID AND elp.LocationId = @rootId
                INNER JOIN Profiles p ON p.ID = elp.ProfileId
                WHERE e.Deactivated = 0 AND p.[" + Permissions.EditProfiles + "] = 1", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@rootId", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
                var ids = new List<int>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ids.Add(Convert.ToInt32(dr[0]));
                    }
                }
                return ids;
            }
        }

        /// <summary>
        /// Active employees homed at the location or below it.
        /// </summary>
        public List<WcfEmployee> GetEmployeesForLocation(int locationId)
        {
            var getter = new WcfEmployeeGetter(mDbConnection);
            var filters = new List<string> { getter.Alias + ".Deactivated = 0" };
            var parameters = new List<DbParameter>();
            var joins = new List<string>();
            getter.AddFiltering(filters, parameters, joins, homeLocationId: locationId);
            return getter.GetFiltered(filters, parameters, joins);
        }

        /// <summary>
        /// The employee if it is homed at the location or below it, else null.
        /// </summary>
        public WcfEmployee GetEmployeeForLocation(int employeeId, int locationId)
        {
            return GetEmployeesForLocation(locationId).FirstOrDefault(e => e.Id == employeeId);
        }

        /// <summary>
        /// Employees holding at least one issued tool.
        /// </summary>
        public List<WcfEmployee> GetEmployeesWithIssuedTools()
        {
            var getter = new WcfEmployeeGetter(mDbConnection);
            return getter.GetFiltered(new List<string> { "EXISTS (SELECT 1 FROM IssuedTools WHERE IssuedTools.EmployeeID = " + getter.Alias + ".ID)" }, null, null);
        }

        #endregion Reading
    }
}
