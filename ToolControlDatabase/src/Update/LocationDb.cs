using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Locations. A location's tag is its row in Tags (Tags.LocationID); its place
    /// in the tree is kept by LocationTreeDb and its contact by LocationsContactsDb.
    /// </summary>
    public class LocationDb : IDbUpdater<WcfLocation>, IDbUpdaterBulk<WcfLocation>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new locations.
        /// </summary>
        public LocationDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfLocation location)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO Locations
            (" + (mUseDbIdentity ? string.Empty : "ID, ") + @"Deactivated, CustomerID, Name, TemplateID, LocationType, Notes)
            " + (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (" + (mUseDbIdentity ? string.Empty : "@id, ") + @"@deactivated, @customerId, @name, @templateId, @locationType, @notes);
            " + (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, location);
                if (mUseDbIdentity)
                {
                    location.Id = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
            WriteTag(location);
        }

        /// <summary>
        /// Writes the locations with their own IDs.
        /// </summary>
        public void Add(List<WcfLocation> locations)
        {
            var db = new LocationDb(mDbConnection, false);
            locations.ForEach(db.Add);
        }

        public void Update(WcfLocation location)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE Locations SET
                Deactivated = @deactivated,
                CustomerID = @customerId,
                Name = @name,
                TemplateID = @templateId,
                LocationType = @locationType,
                Notes = @notes
                WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, location);
                command.ExecuteNonQuery();
            }
            WriteTag(location);
        }

        public WcfLocation GetById(int id)
        {
            return new WcfLocationGetter(mDbConnection).GetByPrimaryKey(id);
        }

        /// <summary>
        /// The parent of the location; null for the root.
        /// </summary>
        public WcfLocation GetParentLocation(int locationId)
        {
            return new WcfLocationGetter(mDbConnection).GetByChildLocationId(locationId);
        }

        /// <summary>
        /// A free ID in the range of IDs given out without the service.
        /// </summary>
        public int GetNextAvailableId()
        {
            return new WcfLocationGetter(mDbConnection).GetNextAvailableLocalId();
        }

        public bool HasActiveLocationType(LocationTypes locationType)
        {
            using (var command = DalFactory.GetDbCommand("SELECT COUNT(*) FROM Locations WHERE LocationType = @locationType AND Deactivated = 0", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationType", SqlDbType.Int, (int)locationType));
                return DalFactory.CheckIfCommandReturnsNonZero(command);
            }
        }

        /// <summary>
        /// Removes the tag from anything but this location, so the location can take it.
        /// </summary>
        public void ClearTagNotAssignedToLocation(int locationId, string tag)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE Tag = @tag AND (LocationID IS NULL OR LocationID <> @id)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, locationId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the customer id from other locations, so this location can take it.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int locationId, string customerId)
        {
            UniqueFieldHelper.ClearOthers(mDbConnection, "Locations", "CustomerID", customerId, locationId);
        }

        public void ClearTemplateFromAllLocations(int templateId)
        {
            using (var command = DalFactory.GetDbCommand("UPDATE Locations SET TemplateID = NULL WHERE TemplateID = @templateId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));
                command.ExecuteNonQuery();
            }
        }

        private void WriteTag(WcfLocation location)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE LocationID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, location.Id));
                command.ExecuteNonQuery();
            }
            if (!string.IsNullOrEmpty(location.Tag))
            {
                new TagDb(mDbConnection).Add(new WcfTag(location.Tag, null, location.Id, null, null));
            }
        }

        private static void AddParameters(DbCommand command, WcfLocation location)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, location.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, location.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, string.IsNullOrEmpty(location.CustomerId) ? null : location.CustomerId));
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, location.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, location.TemplateId));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationType", SqlDbType.Int, (int)location.LocationType));
            command.Parameters.Add(DalFactory.GetDbParameter("@notes", SqlDbType.NVarChar, location.Notes));
        }
    }
}
