using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for StatusTypes and their two texts. IDs are the ToolStatuses values on every
    /// database; the texts are numbered by the database only on the service.
    /// </summary>
    public class StatusTypeDb : IDbUpdater<WcfStatusType>, IDbUpdaterBulk<WcfStatusType>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public StatusTypeDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfStatusType statusType)
        {
            var textDb = new CustomTextDb(mDbConnection, mUseDbIdentity);
            textDb.Add(statusType.NameText);
            textDb.Add(statusType.AbbrevText);
            Write(@"INSERT INTO StatusTypes (ID, NameTextID, AbbrevTextID, Background, SupportedDevices, Protected, GenerateWarning, GenerateAlert,
                    HideIssuedTool, ReturnClearPrompt, BlockSetPresent, AndonCustomBehavior, UndefinedState)
                VALUES (@id, @nameTextId, @abbrevTextId, @background, @supportedDevices, @protected, @generateWarning, @generateAlert,
                    @hideIssuedTool, @returnClearPrompt, @blockSetPresent, @andonCustomBehavior, @undefinedState)", statusType);
        }

        /// <summary>
        /// Writes the status types and their texts with their own IDs.
        /// </summary>
        public void Add(List<WcfStatusType> statusTypes)
        {
            var db = new StatusTypeDb(mDbConnection, false);
            statusTypes.ForEach(db.Add);
        }

        /// <summary>
        /// Writes the status type over the stored one; texts without an ID take the stored
        /// type's text IDs.
        /// </summary>
        public void UpdateSpecial(WcfStatusType statusType, WcfStatusType previous)
        {
            if (statusType.NameText.Id <= 0) statusType.NameText.Id = previous.NameText.Id;
            if (statusType.AbbrevText.Id <= 0) statusType.AbbrevText.Id = previous.AbbrevText.Id;
            var textDb = new CustomTextDb(mDbConnection, mUseDbIdentity);
            textDb.AddOrUpdate(statusType.NameText);
            textDb.AddOrUpdate(statusType.AbbrevText);
            Write(@"UPDATE StatusTypes SET NameTextID = @nameTextId, AbbrevTextID = @abbrevTextId, Background = @background,
                    SupportedDevices = @supportedDevices, Protected = @protected, GenerateWarning = @generateWarning, GenerateAlert = @generateAlert,
                    HideIssuedTool = @hideIssuedTool, ReturnClearPrompt = @returnClearPrompt, BlockSetPresent = @blockSetPresent,
                    AndonCustomBehavior = @andonCustomBehavior, UndefinedState = @undefinedState
                WHERE ID = @id", statusType);
        }

        private void Write(string sql, WcfStatusType statusType)
        {
            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, statusType.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@nameTextId", SqlDbType.Int, statusType.NameText.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@abbrevTextId", SqlDbType.Int, statusType.AbbrevText.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@background", SqlDbType.Char, statusType.Background));
                command.Parameters.Add(DalFactory.GetDbParameter("@supportedDevices", SqlDbType.Int, (int)statusType.SupportedDevices));
                command.Parameters.Add(DalFactory.GetDbParameter("@protected", SqlDbType.Bit, statusType.Protected));
                command.Parameters.Add(DalFactory.GetDbParameter("@generateWarning", SqlDbType.Bit, statusType.Behavior == StatusTypeBehaviors.Warning));
                command.Parameters.Add(DalFactory.GetDbParameter("@generateAlert", SqlDbType.Bit, statusType.Behavior == StatusTypeBehaviors.Alert));
                command.Parameters.Add(DalFactory.GetDbParameter("@hideIssuedTool", SqlDbType.Bit, statusType.Behavior == StatusTypeBehaviors.ManagedOutOfBox));
                command.Parameters.Add(DalFactory.GetDbParameter("@returnClearPrompt", SqlDbType.Bit, statusType.ReturnClearPrompt));
                command.Parameters.Add(DalFactory.GetDbParameter("@blockSetPresent", SqlDbType.Bit, statusType.BlockSetPresent));
                command.Parameters.Add(DalFactory.GetDbParameter("@andonCustomBehavior", SqlDbType.Int, statusType.AndonCustomBehavior));
                command.Parameters.Add(DalFactory.GetDbParameter("@undefinedState", SqlDbType.Bit, statusType.UndefinedState));
                command.ExecuteNonQuery();
            }
        }
    }
}
