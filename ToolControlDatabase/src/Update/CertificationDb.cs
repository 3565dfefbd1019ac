using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Certifications (qualifications employees hold and master tools require).
    /// </summary>
    public class CertificationDb : IDbUpdater<WcfCertification>, IDbUpdaterBulk<WcfCertification>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public CertificationDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfCertification certification)
        {
            int textId = TextTableDb.AddText(mDbConnection, mUseDbIdentity, certification.CustomText);
            certification.Id = Insert(mDbConnection, "Certifications", mUseDbIdentity, "ID", certification.Id,
                V("CustomTextID", SqlDbType.Int, textId));
        }

        public void Add(List<WcfCertification> certifications)
        {
            var db = new CertificationDb(mDbConnection, false);
            certifications.ForEach(db.Add);
        }

        public void Update(WcfCertification certification)
        {
            TextTableDb.UpdateText(mDbConnection, mUseDbIdentity, "Certifications", "CustomTextID", "ID", certification.Id, certification.CustomText);
        }

        /// <summary>
        /// Deletes the certification with the employees' and master tools' links to it.
        /// </summary>
        public void Delete(WcfCertification certification)
        {
            DbRowHelper.Delete(mDbConnection, "EmployeeCertifications", V("CertificationID", SqlDbType.Int, certification.Id));
            DbRowHelper.Delete(mDbConnection, "MasterTools_Certifications", V("CertificationID", SqlDbType.Int, certification.Id));
            TextTableDb.DeleteRowAndText(mDbConnection, "Certifications", "CustomTextID", "ID", certification.Id);
        }
    }
}
