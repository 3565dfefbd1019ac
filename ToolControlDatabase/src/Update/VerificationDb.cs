using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Verifications (the prompts shown on issue or return of a master tool) and
    /// their assignment to master tools (MasterTools.IssueVerify / ReturnVerify).
    /// </summary>
    public class VerificationDb : IDbUpdater<WcfVerification>, IDbUpdaterBulk<WcfVerification>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        private readonly LogInfo mLogInfo;

        public VerificationDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The service database: ids from the database, and master tool assignments logged.
        /// </summary>
        public VerificationDb(LogInfo logInfo) : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfVerification verification)
        {
            int textId = TextTableDb.AddText(mDbConnection, mUseDbIdentity, verification.CustomText);
            verification.Id = Insert(mDbConnection, "Verifications", mUseDbIdentity, "ID", verification.Id, Values(verification, textId));
        }

        public void Add(List<WcfVerification> verifications)
        {
            var db = new VerificationDb(mDbConnection, false);
            verifications.ForEach(db.Add);
        }

        public void Update(WcfVerification verification)
        {
            int textId = TextTableDb.UpdateText(mDbConnection, mUseDbIdentity, "Verifications", "CustomTextID", "ID", verification.Id, verification.CustomText);
            DbRowHelper.Update(mDbConnection, "Verifications", V("ID", SqlDbType.Int, verification.Id), Values(verification, textId));
        }

        /// <summary>
        /// Deletes the verification; master tools still pointing at it lose the prompt.
        /// </summary>
        public void Delete(WcfVerification verification)
        {
            Execute(mDbConnection, "UPDATE MasterTools SET IssueVerify = NULL WHERE IssueVerify = @id", V("@id", SqlDbType.Int, verification.Id));
            Execute(mDbConnection, "UPDATE MasterTools SET ReturnVerify = NULL WHERE ReturnVerify = @id", V("@id", SqlDbType.Int, verification.Id));
            TextTableDb.DeleteRowAndText(mDbConnection, "Verifications", "CustomTextID", "ID", verification.Id);
        }

        /// <summary>
        /// Frees the name when another verification holds it (databases that take rows from the
        /// service).
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueFieldHelper.RenameOthers(mDbConnection, "Verifications", "Name", name, id);
        }

        /// <summary>
        /// Makes the verification the issue (forIssue) or return prompt of exactly the given master
        /// tools: they get it, and master tools that had it and are not listed lose it. Returns the
        /// change logs when built with a LogInfo, else an empty list.
        /// </summary>
        public List<WcfEventLog> AssignToMasterTools(WcfVerification verification, int[] masterToolIds, bool forIssue)
        {
            string column = forIssue ? "IssueVerify" : "ReturnVerify";
            var logs = new List<WcfEventLog>();
            var wanted = new HashSet<int>(masterToolIds ?? new int[0]);

            List<int> current = ReadInts(mDbConnection, "SELECT ID FROM MasterTools WHERE " + column + " = @id", V("@id", SqlDbType.Int, verification.Id));
            var verificationNames = new Dictionary<int, string>();
            string NameOf(int? id)
            {
                if (id == null) return string.Empty;
                if (!verificationNames.TryGetValue(id.Value, out string name))
                {
                    name = new WcfVerificationGetter(mDbConnection).GetByPrimaryKey(id.Value)?.Name ?? string.Empty;
                    verificationNames[id.Value] = name;
                }
                return name;
            }

            foreach (int masterToolId in current.Where(id => !wanted.Contains(id)))
            {
                Execute(mDbConnection, "UPDATE MasterTools SET " + column + " = NULL WHERE ID = @id", V("@id", SqlDbType.Int, masterToolId));
                if (mLogInfo != null)
                    logs.Add(Log(masterToolId, forIssue, verification.Name, string.Empty));
            }

            foreach (int masterToolId in wanted.Where(id => !current.Contains(id)))
            {
                object previous = Scalar(mDbConnection, "SELECT " + column + " FROM MasterTools WHERE ID = @id", V("@id", SqlDbType.Int, masterToolId));
                int changed = Execute(mDbConnection, "UPDATE MasterTools SET " + column + " = @verificationId WHERE ID = @id",
                    V("@verificationId", SqlDbType.Int, verification.Id), V("@id", SqlDbType.Int, masterToolId));
                if (mLogInfo != null && changed > 0)
                    logs.Add(Log(masterToolId, forIssue, NameOf(previous == null ? (int?)null : System.Convert.ToInt32(previous)), verification.Name));
            }

            if (mLogInfo != null && logs.Count > 0)
                new EventLogDb(mDbConnection, true).AddEventLogs(logs);
            return logs;
        }

        private WcfEventLog Log(int masterToolId, bool forIssue, string was, string @is)
        {
            return forIssue
                ? MasterToolLogBuilder.IssueVerifyChanged(mLogInfo.LogTime, mLogInfo.EmployeeId, masterToolId, was, @is)
                : MasterToolLogBuilder.ReturnVerifyChanged(mLogInfo.LogTime, mLogInfo.EmployeeId, masterToolId, was, @is);
        }

        private static DbValue[] Values(WcfVerification verification, int textId)
        {
            return new[]
            {
                V("Name", SqlDbType.NVarChar, verification.Name ?? string.Empty),
                V("Description", SqlDbType.NVarChar, verification.Description ?? string.Empty),
                V("CustomTextID", SqlDbType.Int, textId),
                V("ImageUpdated", SqlDbType.DateTime, verification.ImageUpdated),
                V("SoundUpdated", SqlDbType.DateTime, verification.SoundUpdated),
                V("DualUserVerify", SqlDbType.Bit, verification.DualUserVerify)
            };
        }
    }
}
