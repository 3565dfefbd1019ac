using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Update;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads an employee together with its admin login, its profiles per location and its groups,
    /// in the form of an update.
    /// </summary>
    public class WcfEmployeeUpdateGetter
    {
        private readonly DbConnection mDbConnection;

        public WcfEmployeeUpdateGetter(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Null when there is no such employee. The admin login is read only where its table
        /// exists, that is on the service database.
        /// </summary>
        public WcfEmployeeUpdate GetByPrimaryKey(int employeeId)
        {
            var employee = new WcfEmployeeGetter(mDbConnection).GetByPrimaryKey(employeeId);
            if (employee == null)
            {
                return null;
            }

            var update = new WcfEmployeeUpdate
            {
                Employee = employee,
                EmployeeAccess = DbModificationHelper.DbTableExists("EmployeeAccess", mDbConnection) ? new EmployeeAccessDb(mDbConnection).GetById(employeeId) : null,
                LocationProfiles = new List<WcfProfileRelation>(),
                Groups = new List<int>()
            };

            using (var command = DalFactory.GetDbCommand("SELECT LocationId, ProfileId FROM Employees_Locations_Profiles WHERE EmployeeId = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        update.LocationProfiles.Add(new WcfProfileRelation { TargetID = Convert.ToInt32(dr[0]), ProfileID = Convert.ToInt32(dr[1]) });
                    }
                }
            }

            using (var command = DalFactory.GetDbCommand("SELECT GroupId FROM Employees_Groups WHERE EmployeeId = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        update.Groups.Add(Convert.ToInt32(dr[0]));
                    }
                }
            }
            return update;
        }
    }
}
