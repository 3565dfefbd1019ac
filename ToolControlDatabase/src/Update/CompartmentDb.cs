/*
 * Writes Compartments rows in one of two ID modes chosen at construction. On a service database
 * the database assigns IDs and the new ID is read back into the item; otherwise the caller's ID is
 * inserted as given. Besides add, bulk add, update and delete, the class can move a compartment to
 * another ID by deleting the row under its local ID and re-adding it under the new one. On a
 * device database, every compartment with an ID of 100000 or more is moved to the next free local
 * ID from WcfCompartmentGetter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    public class CompartmentDb : IDbUpdaterFull<WcfCompartment>, IDbDeleteById
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Set from isServiceDb; it switches Add between database-assigned and caller-supplied IDs
        /// and makes Remap throw.
        /// </summary>
        private readonly bool mUseIdentityPk;
        /// <summary>
        /// Only controls whether RemapAllToLocalIdRange may run.
        /// </summary>
        private readonly bool mIsDeviceDb;

        public CompartmentDb(DbConnection dbConnection, bool isServiceDb, bool isDeviceDb)
        {
            mDbConnection = dbConnection;
            mUseIdentityPk = isServiceDb;
            mIsDeviceDb = isDeviceDb;
        }

        public void Add(WcfCompartment item)
        {
            using (DbCommand cmd = DalFactory.GetDbCommand(
                @"INSERT INTO Compartments
            (
                " + (mUseIdentityPk ? string.Empty : "ID, ") + @"
                LocationID,
                CompartmentNumber,
                Type,
                ToolID
            )
            " + (mUseIdentityPk ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (
               " + (mUseIdentityPk ? string.Empty : "@id, ") + @"
                @locationID,
                @compartmentNumber,
                @type,
                @toolID
            );
            " + (mUseIdentityPk ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParams(cmd, item);

                if (!mUseIdentityPk)
                {
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    item.ID = (int)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Copies each item's ID as given, in either mode, and changes no item afterwards.
        /// </summary>
        public void Add(List<WcfCompartment> items)
        {
            using (var table = new System.Data.DataTable())
            {
                table.Columns.Add("ID", typeof(int));
                table.Columns.Add("LocationID", typeof(int));
                table.Columns.Add("CompartmentNumber", typeof(int));
                table.Columns.Add("Type", typeof(int));
                table.Columns.Add("ToolID", typeof(int));

                for (int i = 0; i < items.Count; i++)
                {
                    table.Rows.Add(items[i].ID, items[i].LocationID, items[i].CompartmentNumber, items[i].Type, items[i].ToolID
                        );
                }

                DalFactory.BulkInsert(this.mDbConnection, "Compartments", table);
            }
        }

        /// <summary>
        /// Rewrites every column except ID of the row whose ID equals item.ID; if no row has that
        /// ID, nothing changes.
        /// </summary>
        public void Update(WcfCompartment item)
        {
            using (DbCommand cmd = DalFactory.GetDbCommand(
                @"UPDATE Compartments
            SET
                LocationID = @locationID,
                CompartmentNumber = @compartmentNumber,
                Type = @type,
                ToolID = @toolID
            WHERE Compartments.ID = @targetId", mDbConnection))
            {
                AddParams(cmd, item);
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, item.ID));
                cmd.ExecuteNonQuery();
            }
        }

        private void AddParams(DbCommand command, WcfCompartment item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, item.ID));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, item.LocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@compartmentNumber", SqlDbType.Int, item.CompartmentNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@type", SqlDbType.Int, item.Type));
            // A null ToolID is stored as DBNull so the column becomes NULL; the object cast gives
            // both branches one type.
            command.Parameters.Add(DalFactory.GetDbParameter("@toolID", SqlDbType.Int, item.ToolID == null ? DBNull.Value : (object)item.ToolID));
        }

        public void Delete(int id)
        {
            using (var cmd = DalFactory.GetDbCommand(@"DELETE FROM Compartments WHERE ID = @targetId", this.mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves a compartment from LocalCompartmentID to Compartment.ID; equal IDs do nothing. If
        /// the target ID is already taken, the call throws before anything is deleted, and only
        /// then is the local row deleted and the compartment re-added under its new ID.
        /// </summary>
        public void Remap(WcfCompartmentSyncData remap, WcfCompartmentGetter getter = null)
        {
            if (this.mUseIdentityPk)
            {
                throw new NotSupportedException("Remap not supported with identity ID (service DB)");
            }

            if (remap.Compartment.ID != remap.LocalCompartmentID)
            {
                if (getter == null)
                {
                    getter = new WcfCompartmentGetter(this.mDbConnection);
                }

                if (getter.GetByPrimaryKey(remap.Compartment.ID) != null)
                {
                    throw new NotImplementedException("Remapping compartment conflicts not handled yet");

                }
                this.Delete(remap.LocalCompartmentID);
                this.Add(remap.Compartment);
            }
        }

        /// <summary>
        /// Example: a compartment with ID 100123 gets the next available local ID, say N, and Remap
        /// deletes row 100123 and inserts the same data as N. The list is fetched once before the
        /// loop, and the same getter goes to Remap for its conflict check.
        /// </summary>
        public void RemapAllToLocalIdRange(WcfCompartmentGetter getter = null)
        {
            if (!this.mIsDeviceDb)
            {
                throw new NotSupportedException("Remap to local only supported on device db");
            }

            if (getter == null)
            {
                getter = new WcfCompartmentGetter(this.mDbConnection);
            }

            var allCompartments = getter.GetAll();
            foreach (var compartment in allCompartments)
            {
                if (compartment.ID >= 100000)
                {
                    var oldCompId = compartment.ID;
                    compartment.ID = getter.GetNextAvailableLocalId();
                    Remap(new WcfCompartmentSyncData(compartment, oldCompId), getter);
                }
            }
        }
    }
}
