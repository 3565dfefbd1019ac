/*
 * Shows the list of units. It configures the base display manager with UnitsMainEditorVM as the
 * details editor, a Name filter, UnitUpdateEvent for refreshes, the add permission and six unit
 * condition locations. The overrides supply the full list and single-item reloads over a
 * connection the caller has opened.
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


namespace ToolControlGUI.MasterTools.Units
{
    /// <summary>
    /// Lists units from the local database, with no deactivate support; adding needs Units_AddEdit.
    /// </summary>
    public class UnitsManager : BaseDisplayManager
    {
        /// <summary>
        /// UnitUpdateEvent here is the event UnitsGuiUpdater publishes, so edits made in the
        /// details editor come back to this list.
        /// </summary>
        public UnitsManager( IDisplayManagerInfo info )
            : base( info, 
                   new AdminDisplayManagerConfig { 
                                         DetailsControl          = new UnitsMainEditorVM( info ),
                                         FilterChoices           = new List<string>{ ToolControlSystem.LocalizedText.GUIStrings.Name }, 
                                         SupportsDeactivate      = false,
                                         ObjectUpdateEvent       = info.EventManager.GetEvent<UnitUpdateEvent>(),
                                         AddPermission           = ToolControlSystem.Enums.Permissions.Units_AddEdit,
                                         },
                   ConditionLocations.Unit_Updated,
                   ConditionLocations.Unit_AddedFromDb,
                   ConditionLocations.Unit_AddedFromService,
                   ConditionLocations.Unit_AddFailed_GUI,
                   ConditionLocations.Unit_AddFailed_DbWriteFail,
                   ConditionLocations.Unit_MarkedDeleted,
                   true ) { }

        /// <summary>
        /// Returns every unit with no per-employee filtering.
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // The connection is owned by the caller and arrives open; it is not closed here.
            var getter = new WcfUnitGetter( dbConnection );
            // The items are cast to IScreenObject for the base list, and ToList materializes them
            // before the caller's connection is released.
            return getter.GetAll().Cast<IScreenObject>().ToList();
        }

        /// <summary>
        /// Returns null-able lookup by primary key for refreshing one row after an update event.
        /// </summary>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            // GetByPrimaryKey can return null for an id it does not find, as UnitsMainEditorVM's
            // check shows, and that null is returned unchanged.
            var getter = new WcfUnitGetter( dbConnection );
            return getter.GetByPrimaryKey( itemId );
        }
    }
}
