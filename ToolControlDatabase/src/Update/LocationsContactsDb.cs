using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for LocationsContacts, the contact employee of a location. A relation holds
    /// the location in Id1 and the employee in Id2; an Id2 of -1 means no contact.
    /// </summary>
    public class LocationsContactsDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public LocationsContactsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Replaces the contact of the location; an Id2 of -1 only removes it.
        /// </summary>
        public void Add(WcfIdRelation relation)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM LocationsContacts WHERE LocationID = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, relation.Id1));
                command.ExecuteNonQuery();
            }
            if (relation.Id2 == -1)
            {
                return;
            }
            using (var command = DalFactory.GetDbCommand("INSERT INTO LocationsContacts (LocationID, EmployeeID) VALUES (@locationId, @employeeId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, relation.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, relation.Id2));
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfIdRelation> relations)
        {
            relations.ForEach(Add);
        }

        /// <summary>
        /// -1 when the location has no contact.
        /// </summary>
        public int GetContactIdForLocationId(int locationId)
        {
            using (var command = DalFactory.GetDbCommand("SELECT EmployeeID FROM LocationsContacts WHERE LocationID = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? -1 : Convert.ToInt32(result);
            }
        }
    }
}
