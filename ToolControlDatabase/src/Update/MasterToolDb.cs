using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlDatabase.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for MasterTools with their user-defined field columns and their tag
    /// (Tags.MasterToolID).
    /// </summary>
    public class MasterToolDb : AbstractUdfDb, IDbUpdater<WcfMasterTool>, IDbUpdaterBulk<WcfMasterTool>
    {
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity (the service database) the database numbers new master tools.
        /// </summary>
        public MasterToolDb(DbConnection dbConnection, bool useDbIdentity, IUserDefinedFieldCacheProvider udfCache = null)
            : base(dbConnection, UserDefinedFieldTargets.MasterTool, udfCache)
        {
            mUseDbIdentity = useDbIdentity;
        }

        private const string Columns = "Deactivated, PartNumber, Description, IssueBehavior, ImageUpdated, IssueUnit, ReturnVerify, IssueVerify, DefaultTolerance, RecordChildEvents, StatusOnTemplateMismatch";
        private const string Values = "@deactivated, @partNumber, @description, @issueBehavior, @imageUpdated, @issueUnit, @returnVerify, @issueVerify, @defaultTolerance, @recordChildEvents, @statusOnTemplateMismatch";

        public void Add(WcfMasterTool masterTool)
        {
            using (var command = DalFactory.GetDbCommand("INSERT INTO MasterTools (" + (mUseDbIdentity ? string.Empty : "ID, ") + Columns +
                UdfExtensions.CreateUserDefinedFieldsForInsert(UserDefinedFields, false) + ")\n" +
                (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) +
                "\nVALUES (" + (mUseDbIdentity ? string.Empty : "@id, ") + Values + UdfExtensions.CreateUserDefinedFieldsForInsert(UserDefinedFields, true) + ");\n" +
                (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                AddParameters(command, masterTool);
                if (mUseDbIdentity)
                {
                    masterTool.Id = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
            WriteTag(masterTool);
        }

        /// <summary>
        /// Writes the master tools with their own IDs.
        /// </summary>
        public void Add(List<WcfMasterTool> masterTools)
        {
            var db = new MasterToolDb(mDbConnection, false, mUdfCache);
            masterTools.ForEach(db.Add);
        }

        public void Update(WcfMasterTool masterTool)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE MasterTools SET
                Deactivated = @deactivated, PartNumber = @partNumber, Description = @description, IssueBehavior = @issueBehavior,
                ImageUpdated = @imageUpdated, IssueUnit = @issueUnit, ReturnVerify = @returnVerify, IssueVerify = @issueVerify,
                DefaultTolerance = @defaultTolerance, RecordChildEvents = @recordChildEvents, StatusOnTemplateMismatch = @statusOnTemplateMismatch
                " + UdfExtensions.CreateUserDefinedFieldsForUpdate(UserDefinedFields) + @"
                WHERE ID = @id", mDbConnection))
            {
                AddParameters(command, masterTool);
                command.ExecuteNonQuery();
            }
            WriteTag(masterTool);
        }

        public void Delete(int masterToolId)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE MasterToolID = @id; DELETE FROM MasterTools WHERE ID = @id;", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterToolId));
                command.ExecuteNonQuery();
            }
        }

        public WcfMasterTool GetById(int masterToolId)
        {
            return new WcfMasterToolGetter(mDbConnection, mUdfCache).GetByPrimaryKey(masterToolId);
        }

        public int GetNextAvailableLocalId()
        {
            return new WcfMasterToolGetter(mDbConnection, mUdfCache).GetNextAvailableLocalId();
        }

        /// <summary>
        /// Master tools numbered by the service (IDs from TableCreation.LOCAL_RESERVED_ID_LIMIT)
        /// that a tool uses.
        /// </summary>
        public List<WcfMasterTool> GetListOfAssignedNonLocal()
        {
            var getter = new WcfMasterToolGetter(mDbConnection, mUdfCache);
            return getter.GetFiltered(new List<string> { $"{getter.Alias}.ID >= @limit", $"EXISTS (SELECT 1 FROM Tools WHERE Tools.MasterToolID = {getter.Alias}.ID)" },
                new List<DbParameter> { DalFactory.GetDbParameter("@limit", SqlDbType.Int, TableCreation.LOCAL_RESERVED_ID_LIMIT) });
        }

        public void ClearTagNotAssignedToMasterTool(int masterToolId, string tag)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE Tag = @tag AND (MasterToolID IS NULL OR MasterToolID <> @id)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterToolId));
                command.ExecuteNonQuery();
            }
        }

        private void WriteTag(WcfMasterTool masterTool)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE MasterToolID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterTool.Id));
                command.ExecuteNonQuery();
            }
            if (!string.IsNullOrEmpty(masterTool.Tag))
            {
                new TagDb(mDbConnection).Add(new WcfTag(masterTool.Tag, null, null, masterTool.Id, null));
            }
        }

        private void AddParameters(DbCommand command, WcfMasterTool masterTool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterTool.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, masterTool.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, masterTool.PartNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@description", SqlDbType.NVarChar, masterTool.Description));
            command.Parameters.Add(DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, (int)masterTool.IssueBehavior));
            command.Parameters.Add(DalFactory.GetDbParameter("@imageUpdated", SqlDbType.DateTime, masterTool.ImageUpdated));
            command.Parameters.Add(DalFactory.GetDbParameter("@issueUnit", SqlDbType.Int, masterTool.IssueUnit));
            command.Parameters.Add(DalFactory.GetDbParameter("@returnVerify", SqlDbType.Int, masterTool.ReturnVerify));
            command.Parameters.Add(DalFactory.GetDbParameter("@issueVerify", SqlDbType.Int, masterTool.IssueVerify));
            command.Parameters.Add(DalFactory.GetDbParameter("@defaultTolerance", SqlDbType.Int, masterTool.DefaultTolerance));
            command.Parameters.Add(DalFactory.GetDbParameter("@recordChildEvents", SqlDbType.Bit, masterTool.RecordChildEvents));
            command.Parameters.Add(DalFactory.GetDbParameter("@statusOnTemplateMismatch", SqlDbType.Bit, masterTool.StatusOnTemplateMismatch));
            UdfExtensions.AddUserDefinedFieldParametersToCommand(command, UserDefinedFields, masterTool.UserDefinedFields);
        }
    }
}
