using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for UserDefinedFields, the definitions of the extra columns (UdfExtensions adds
    /// and drops the columns themselves).
    /// </summary>
    public class UserDefinedFieldDb : IDbUpdater<WcfUserDefinedField>, IDbUpdaterBulk<WcfUserDefinedField>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public UserDefinedFieldDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfUserDefinedField field)
        {
            int textId = TextTableDb.AddText(mDbConnection, mUseDbIdentity, field.NameText);
            field.ID = Insert(mDbConnection, "UserDefinedFields", mUseDbIdentity, "ID", field.ID,
                V("TargetTable", SqlDbType.Int, (int)field.TargetTable),
                V("DataType", SqlDbType.Int, (int)field.DataType),
                V("NameTextID", SqlDbType.Int, textId));
        }

        public void Add(List<WcfUserDefinedField> fields)
        {
            var db = new UserDefinedFieldDb(mDbConnection, false);
            fields.ForEach(db.Add);
        }

        /// <summary>
        /// Only the name can change: the target table and data type fix the column.
        /// </summary>
        public void Update(WcfUserDefinedField field)
        {
            TextTableDb.UpdateText(mDbConnection, mUseDbIdentity, "UserDefinedFields", "NameTextID", "ID", field.ID, field.NameText);
        }

        public void Delete(WcfUserDefinedField field)
        {
            TextTableDb.DeleteRowAndText(mDbConnection, "UserDefinedFields", "NameTextID", "ID", field.ID);
        }
    }
}
