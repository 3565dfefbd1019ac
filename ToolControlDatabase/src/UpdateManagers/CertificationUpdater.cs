/*
 * Applies one certification change to the database through the update-manager interface.
 * ManageUpdate looks up the stored certification by Id, then adds, deletes or updates it, and
 * keeps the stored copy in mPreviousItem. GetPreviousInfo and LogChanges compare against that
 * copy, so they only see the old state after ManageUpdate has run. Validate reports nothing; the
 * rules are enforced inside ManageUpdate by throwing ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class CertificationUpdater : IDbUpdateManager
    {
        /// <summary>
        /// The incoming certification. Its Id selects the stored row, and its Delete flag selects
        /// deletion when that row exists.
        /// </summary>
        private WcfCertification mUpdate;
        /// <summary>
        /// Stays null until ManageUpdate runs. It also stays null when the Id is not stored yet, so
        /// an addition is logged against a null previous item.
        /// </summary>
        private WcfCertification mPreviousItem;
        private bool mUseDbIdentity;

        #region IDbUpdateManager
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.Certifications_Panel;

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public CertificationUpdater(WcfCertification update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "CertificationUpdater";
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
        /// Expects ManageUpdate to have run first, because the previous item used for the
        /// comparison is loaded there.
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return CertificationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get { return mRecordedEvents; } }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>();
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            CertificationDb db = new CertificationDb(logInfo.DbConnection, mUseDbIdentity);

            // The result of this lookup decides the branch: no stored row means the update is a
            // new certification.
            mPreviousItem = new WcfCertificationGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);
            if (mPreviousItem == null)
            {
                // A new certification needs custom text with at least one active string. Null text
                // or a count of zero throws before anything is written.
                if (mUpdate.CustomText == null || CustomTextChangeLogger.LogActiveStrings(mUpdate.CustomText).Count <= 0)
                    throw new ArgumentException("No custom text was defined for new certification");

                db.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete)
                {
                    db.Delete(mUpdate);
                }
                else
                {
                    // On an existing certification the custom text, which the message treats as
                    // its name, must match the stored text. A null CustomText skips the check, so
                    // the other fields can still be updated.
                    if (mUpdate.CustomText != null && !mUpdate.CustomText.TextEqual(mPreviousItem.CustomText))
                        throw new ArgumentException(string.Format("Cannot change name for certification id {0}", mUpdate.Id));

                    db.Update(mUpdate);
                }
            }
        }

        #endregion
    }
}
