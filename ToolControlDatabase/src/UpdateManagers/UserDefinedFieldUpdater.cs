/*
 * Applies one user-defined field change, which covers both the field's row and a matching database
 * column that is added or dropped with it. Validate delegates to the field validator. ManageUpdate
 * loads the stored field by ID to choose between add, update and delete, and keeps that stored
 * field for GetPreviousInfo and LogChanges.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.UserDefinedFields;
using ToolControlDatabase.Validators;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class UserDefinedFieldUpdater : IDbUpdateManager
    {
        private readonly WcfUserDefinedField mUpdate;
        /// <summary>
        /// Stays null until ManageUpdate runs, and also for fields that are not stored yet.
        /// </summary>
        private WcfUserDefinedField mPreviousItem;
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UserDefinedField_ItemsPanel;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        /// <summary>
        /// This class processes UDF updates.
        /// <param name="update">Changes to be made.</param>
        /// <param name="useDbIdentity">Don't update the database identity column if False.</param>
        /// </summary>
        public UserDefinedFieldUpdater(WcfUserDefinedField update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "UserDefinedFieldUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return UserDefinedFieldChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            // The same useDbIdentity flag is passed here and to the database object in
            // ManageUpdate.
            return WcfUserDefinedFieldValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            UserDefinedFieldDb db = new UserDefinedFieldDb(logInfo.DbConnection, mUseDbIdentity);

            mPreviousItem = new WcfUserDefinedFieldGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.ID);
            if (mPreviousItem == null)
            {
                // A delete request for a field that is not stored does nothing.
                if (mUpdate.Delete) return;
                db.Add(mUpdate);
                // The column is added after the row is written.
                mUpdate.AddColumn(logInfo.DbConnection);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    // The column is dropped before the row is deleted.
                    mUpdate.DropColumn(logInfo.DbConnection);
                    db.Delete(mUpdate);
                }
                else
                {
                    // An update changes only the row; no column is added or dropped.
                    db.Update(mUpdate);
                }
            }
        }
    }
}
