using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for DefaultTools.
    /// </summary>
    public class DefaultToolDb : IDbUpdater<WcfDefaultTool>, IDbUpdaterBulk<WcfDefaultTool>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new default tools.
        /// </summary>
        public DefaultToolDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfDefaultTool defaultTool)
        {
            using (var command = DalFactory.GetDbCommand("INSERT INTO DefaultTools (" + (mUseDbIdentity ? string.Empty : "ID, ") + "PartNumber, Description, MasterIdDefault, IssueBehavior)\n" +
                (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) +
                "\nVALUES (" + (mUseDbIdentity ? string.Empty : "@id, ") + "@partNumber, @description, @masterIdDefault, @issueBehavior);\n" +
                (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, defaultTool);
                if (mUseDbIdentity)
                {
                    defaultTool.Id = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the default tools with their own IDs.
        /// </summary>
        public void Add(List<WcfDefaultTool> defaultTools)
        {
            var db = new DefaultToolDb(mDbConnection, false);
            defaultTools.ForEach(db.Add);
        }

        public void Update(WcfDefaultTool defaultTool)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE DefaultTools SET PartNumber = @partNumber, Description = @description,
                MasterIdDefault = @masterIdDefault, IssueBehavior = @issueBehavior WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, defaultTool);
                command.ExecuteNonQuery();
            }
        }

        public void Delete(int defaultToolId)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM DefaultTools WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, defaultToolId));
                command.ExecuteNonQuery();
            }
        }

        public WcfDefaultTool GetById(int defaultToolId)
        {
            return new WcfDefaultToolGetter(mDbConnection).GetByPrimaryKey(defaultToolId);
        }

        public int GetNextAvailableLocalId()
        {
            return new WcfDefaultToolGetter(mDbConnection).GetNextAvailableLocalId();
        }

        public List<WcfDefaultTool> GetListOfAllByPartNumberIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            return new WcfDefaultToolGetter(mDbConnection).FilterByPartNumberAndIssueBehavior(partNumber, issueBehavior);
        }

        /// <summary>
        /// Default tools numbered without the service.
        /// </summary>
        public List<WcfDefaultTool> GetListOfLocal()
        {
            return Filter("{0}.ID < @limit");
        }

        /// <summary>
        /// Default tools numbered by the service that a tool uses.
        /// </summary>
        public List<WcfDefaultTool> GetListOfAssignedNonLocal()
        {
            return Filter("{0}.ID >= @limit AND EXISTS (SELECT 1 FROM Tools WHERE Tools.DefaultToolID = {0}.ID)");
        }

        private List<WcfDefaultTool> Filter(string filter)
        {
            var getter = new WcfDefaultToolGetter(mDbConnection);
            return getter.GetFiltered(new List<string> { string.Format(filter, getter.Alias) },
                new List<DbParameter> { DalFactory.GetDbParameter("@limit", SqlDbType.Int, TableCreation.LOCAL_RESERVED_ID_LIMIT) });
        }

        private static void AddParameters(DbCommand command, WcfDefaultTool defaultTool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, defaultTool.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, defaultTool.PartNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@description", SqlDbType.NVarChar, defaultTool.Description));
            command.Parameters.Add(DalFactory.GetDbParameter("@masterIdDefault", SqlDbType.Int, defaultTool.MasterIdDefault));
            command.Parameters.Add(DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, (int)defaultTool.IssueBehavior));
        }
    }
}
