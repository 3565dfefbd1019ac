using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Pockets, the trained places of tools in device drawers.
    /// </summary>
    public class PocketsDb : IDbUpdater<WcfPocket>, IDbUpdaterBulk<WcfPocket>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new pockets.
        /// </summary>
        public PocketsDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        private const string Columns = "LocationID, Drawer, Tolerance, ROIID, MasterToolID, FoamFilePartNumber, FoamFileSNumber";

        public void Add(WcfPocket pocket)
        {
            using (var command = DalFactory.GetDbCommand("INSERT INTO Pockets (" + (mUseDbIdentity ? string.Empty : "ID, ") + Columns + ")\n" +
                (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) +
                "\nVALUES (" + (mUseDbIdentity ? string.Empty : "@ID, ") + "@" + Columns.Replace(", ", ", @") + ");\n" +
                (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, pocket);
                if (mUseDbIdentity)
                {
                    pocket.ID = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the pockets with their own IDs.
        /// </summary>
        public void Add(List<WcfPocket> pockets)
        {
            var db = new PocketsDb(mDbConnection, false);
            pockets.ForEach(db.Add);
        }

        public void Update(WcfPocket pocket)
        {
            using (var command = DalFactory.GetDbCommand("UPDATE Pockets SET " + string.Join(", ", Array.ConvertAll(Columns.Split(','), c => c.Trim() + " = @" + c.Trim())) +
                " WHERE ID = @ID", mDbConnection))
            {
                AddParameters(command, pocket);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(int pocketId)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Pockets WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, pocketId));
                command.ExecuteNonQuery();
            }
        }

        public WcfPocket GetById(int pocketId)
        {
            return new WcfPocketGetter(mDbConnection).GetByPrimaryKey(pocketId);
        }

        /// <summary>
        /// The pockets of the drawer at every location of this database (a device holds its own
        /// pockets only).
        /// </summary>
        public List<WcfPocket> GetForDrawer(int drawer)
        {
            var getter = new WcfPocketGetter(mDbConnection);
            return getter.GetFiltered(new List<string> { getter.Alias + ".Drawer = @drawer" },
                new List<DbParameter> { DalFactory.GetDbParameter("@drawer", SqlDbType.Int, drawer) });
        }

        public WcfPocket GetByDrawerAndSNumber(int drawer, int sNumber)
        {
            return new WcfPocketGetter(mDbConnection).GetByDrawerAndSNumber(drawer, sNumber);
        }

        private static void AddParameters(DbCommand command, WcfPocket pocket)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@ID", SqlDbType.Int, pocket.ID));
            command.Parameters.Add(DalFactory.GetDbParameter("@LocationID", SqlDbType.Int, pocket.LocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@Drawer", SqlDbType.Int, pocket.Drawer));
            command.Parameters.Add(DalFactory.GetDbParameter("@Tolerance", SqlDbType.Int, pocket.Tolerance));
            command.Parameters.Add(DalFactory.GetDbParameter("@ROIID", SqlDbType.Int, pocket.ROIID));
            command.Parameters.Add(DalFactory.GetDbParameter("@MasterToolID", SqlDbType.Int, pocket.MasterToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@FoamFilePartNumber", SqlDbType.NVarChar, pocket.FoamFilePartNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@FoamFileSNumber", SqlDbType.Int, pocket.FoamFileSNumber));
        }
    }
}
