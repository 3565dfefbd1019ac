/*
 * Shows the list of maintenance types. It gives the base display manager the editor, a Name
 * filter, the update event to listen for, the add permission and six condition locations specific
 * to maintenance types. The two overrides let the base load the full list, or reload one item by
 * id, over a connection the caller has already opened.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlDatabase.Getters;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using System.Data.Common;


namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    /// <summary>
    /// Lists maintenance types from the local database with no deactivate support; adding needs
    /// MaintTypes_AddEdit.
    /// </summary>
    public class MaintenanceTypesManager : BaseDisplayManager
    {
        /// <summary>
        /// The config creates and holds the details editor. The event it names is the same one
        /// MaintenanceTypeGuiUpdater publishes, so saves made in the editor come back to this
        /// manager.
        /// </summary>
        public MaintenanceTypesManager( IDisplayManagerInfo info )
            : base( info, 
                   new AdminDisplayManagerConfig { 
                                         DetailsControl          = new MaintenanceTypesMainEditorVM( info ),
                                         FilterChoices           = new List<string>{ ToolControlSystem.LocalizedText.GUIStrings.Name }, 
                                         SupportsDeactivate      = false,
                                         ObjectUpdateEvent       = info.EventManager.GetEvent<MaintenanceTypeUpdateEvent>(),
                                         AddPermission           = ToolControlSystem.Enums.Permissions.MaintTypes_AddEdit,
                                         },
                   ConditionLocations.MaintenanceType_Updated,
                   ConditionLocations.MaintenanceType_AddedFromDb,
                   ConditionLocations.MaintenanceType_AddedFromService,
                   ConditionLocations.MaintenanceType_AddFailed_GUI,
                   ConditionLocations.MaintenanceType_AddFailed_DbWriteFail,
                   ConditionLocations.MaintenanceType_MarkedDeleted,
                   true ) { }

        /// <summary>
        /// Returns every maintenance type with no per-employee filtering.
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // The caller supplies the connection already open, and this method neither opens nor
            // disposes it.
            var getter = new WcfMaintenanceTypeGetter( dbConnection );
            // Cast turns the getter's typed results into IScreenObject. ToList materializes them
            // while the caller's connection is still usable.
            return getter.GetAll().Cast<IScreenObject>().ToList();
        }

        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            var getter = new WcfMaintenanceTypeGetter( dbConnection );
            // The result may be null for an unknown id, as the editor's own null check on this
            // getter shows.
            return getter.GetByPrimaryKey( itemId );
        }
    }
}
