/*
 * Adds, updates or deletes one verification and its master-tool assignments as an
 * IDbUpdateManager. ManageUpdate loads the stored verification into mPreviousItem, so LogChanges
 * and GetPreviousInfo see it only after ManageUpdate has run. Events returned by the assignment
 * calls, plus a deletion event on the service database, are collected in RecordedEvents.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class VerificationUpdater: IDbUpdateManager
    {
        private readonly WcfVerificationUpdate mUpdate;
        /// <summary>
        /// Null until ManageUpdate loads the stored verification.
        /// </summary>
        private WcfVerification mPreviousItem;
        private readonly bool mIsServiceDb;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.VerificationUpdate;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public VerificationUpdater(WcfVerificationUpdate update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return "VerificationUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        /// <summary>
        /// Compares the new verification with mPreviousItem, which is null if ManageUpdate has not
        /// run or the verification is new.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return VerificationChangeLogger.LogChanges(mUpdate.Verification, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfVerificationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // The service database gets the whole LogInfo; any other database gets only the
            // connection.
            VerificationDb verificationDb = mIsServiceDb ? new VerificationDb(logInfo) : new VerificationDb(logInfo.DbConnection, false);

            if (!mIsServiceDb)
            {
                // Only outside the service database is the name passed for clearing from other
                // verification ids.
                verificationDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Verification.Id, mUpdate.Verification.Name);
            }

            // previous verification - used for logging
            mPreviousItem = new WcfVerificationGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Verification.Id);
            if (mPreviousItem == null)
            {
                // New verification
                if (mUpdate.Delete)
                {
                    if (mIsServiceDb)
                    {
                        throw new ArgumentException($"Cannot delete non-existing verification id {mUpdate.Verification.Id}");
                    }
                    //else nothing to do
                    return;
                }
                else
                {
                    // New verification
                    verificationDb.Add(mUpdate.Verification);
                }
            }
            else if (mUpdate.Delete)
            {
                // With delete, the assignment calls below still run, but with empty arrays.
                mUpdate.MasterToolIdsForIssue = new int[0];
                mUpdate.MasterToolIdsForReturn = new int[0];

                // delete needs to be on server because dispensor does not allow delete
                if (mIsServiceDb)
                {
                    var logEvent = VerificationLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Verification.Id, mPreviousItem.Name);
                    new EventLogDb(logInfo.DbConnection, mIsServiceDb).AddEventLog(logEvent);
                    RecordedEvents.Add(logEvent);
                }
            }
            else
            {
                verificationDb.Update(mUpdate.Verification);
            }

            if (mUpdate.MasterToolIdsForIssue != null)
            {
                RecordedEvents.AddRange(verificationDb.AssignToMasterTools(mUpdate.Verification, mUpdate.MasterToolIdsForIssue, true));
            }
            if (mUpdate.MasterToolIdsForReturn != null)
            {
                RecordedEvents.AddRange(verificationDb.AssignToMasterTools(mUpdate.Verification, mUpdate.MasterToolIdsForReturn, false));
            }

            // Deletion comes after the assignments; mPreviousItem is non-null here, because a
            // delete of a missing verification has already returned or thrown.
            if (mUpdate.Delete)
            {
                verificationDb.Delete(mPreviousItem);
            }
        }
    }
}
