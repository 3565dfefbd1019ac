/*
 * Editor view model for certifications. It reads a certification's custom text from the database
 * by id, and it turns the editor's current state into CertificationGuiUpdater objects for saving,
 * deleting or restoring. Each update carries the selected id and the custom text taken from
 * InfoEditor, and only the Delete flag differs between them.
 */
using System;
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    public class CertificationsMainEditorVM : BaseObjectMainEditor
    {
        public CertificationsMainEditorVM(IDisplayManagerInfo info) : base(info, Permissions.EmployeeCertificationsEdit)
        {
        }

        protected override WcfCustomText GetCustomText(int id)
        {
            using (var db = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                db.Open();
                // The getter works on the connection opened just above, and the using block
                // disposes that connection after the lookup. If GetByPrimaryKey returns null, the
                // ?. operator yields null custom text instead of throwing.
                var getter = new WcfCertificationGetter(db, null, null);
                return getter.GetByPrimaryKey(id)?.CustomText;
            }
        }

        /// <summary>
        /// Delete sends Delete = true; restore sends Delete = false.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            return
                new CertificationGuiUpdater(new WcfCertification
                {
                    Id = this.mSelectedId,
                    CustomText = this.InfoEditor.GetCustomTextUpdate(),
                    Delete = !restore
                });
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // The updater is handed to the callback at once rather than returned. Delete is fixed
            // to false, so a plain save never marks the certification deleted.
            callback(new CertificationGuiUpdater(new WcfCertification
            {
                Id = this.mSelectedId,
                CustomText = this.InfoEditor.GetCustomTextUpdate(),
                Delete = false
            }));
        }
    }
}
