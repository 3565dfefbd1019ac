/*
 * Sets up the certifications list screen by giving BaseDisplayManager its configuration: the
 * editor view model, a name-only filter choice, no deactivate support, the certification update
 * event, the permission needed to add, and the condition locations used for error reporting. Both
 * overrides read through WcfCertificationGetter on the connection they are given. One returns the
 * whole list and the other returns a single item by primary key.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Certifications
{
    public class CertificationsManager : BaseDisplayManager
    {
        public CertificationsManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new CertificationsMainEditorVM(info),
                FilterChoices = new List<string> {GUIStrings.Name},
                SupportsDeactivate = false,
                ObjectUpdateEvent = info.EventManager.GetEvent<CertificationUpdateEvent>(),
                AddPermission = Permissions.EmployeeCertificationsEditInclAdd
            }, ConditionLocations.CertificationsRun,
            ConditionLocations.GetAllCertificationsError,
            ConditionLocations.GetCertificationByIdError,
            ConditionLocations.UpdateCertificationSelectError,
            ConditionLocations.DeleteCertificationsError,
            ConditionLocations.RestoreCertificationsError,
            true)
        {
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            var getter = new WcfCertificationGetter(dbConnection, null, null);
            // Each certification the getter returns is cast to IScreenObject and listed, and
            // nothing here narrows the list by employee.
            return getter.GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            var getter = new WcfCertificationGetter(dbConnection, null, null);
            return getter.GetByPrimaryKey(itemId);
        }
    }
}
