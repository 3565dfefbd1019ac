using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Display manager for the audit types screen: audit types can be deleted but not deactivated,
    /// and adding needs the audit type permission.
    /// </summary>
    public class AuditTypesManager : BaseDisplayManager
    {
        public AuditTypesManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new AuditTypesMainEditorVM(info),
                FilterChoices = new List<string> { GUIStrings.Name },
                SupportsDeactivate = false,
                ObjectUpdateEvent = info.EventManager.GetEvent<AuditTypeUpdateEvent>(),
                AddPermission = Permissions.CAN_MODIFY_AUDIT_TYPES
            }, ConditionLocations.ExecutingEditAuditTypes,
            ConditionLocations.ExecutingEditAuditTypes,
            ConditionLocations.ExecutingEditAuditTypes,
            ConditionLocations.ExecutingEditAuditTypes,
            ConditionLocations.ExecutingEditAuditTypes,
            ConditionLocations.ExecutingEditAuditTypes,
            true)
        {
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return new WcfAuditTypeGetter(dbConnection).GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new WcfAuditTypeGetter(dbConnection).GetByPrimaryKey(itemId);
        }
    }
}
