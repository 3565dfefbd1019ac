using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// Display manager of the work location templates screen, which the system objects editor
    /// opens: templates can be deleted but not deactivated, and adding needs the permission to
    /// create location generics.
    /// </summary>
    public class TemplatesManager : BaseDisplayManager
    {
        public TemplatesManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new TemplatesMainEditorVM(info),
                FilterChoices = new List<string> { GUIStrings.Name },
                SupportsDeactivate = false,
                ObjectUpdateEvent = info.EventManager.GetEvent<TemplateUpdateEvent>(),
                AddPermission = Permissions.CreateLocationGenerics
            }, ConditionLocations.ExecutingEditTemplates,
            ConditionLocations.ExecutingEditTemplates,
            ConditionLocations.ExecutingEditTemplates,
            ConditionLocations.ExecutingEditTemplates,
            ConditionLocations.ExecutingEditTemplates,
            ConditionLocations.ExecutingEditTemplates,
            true)
        {
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return new LocationTemplateDb(dbConnection).GetListOfAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new LocationTemplateDb(dbConnection).GetTemplateNameDisplay(itemId);
        }
    }
}
