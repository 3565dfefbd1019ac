/*
 * Edits a single maintenance type. It reads the custom text for an id from the local database and
 * builds MaintenanceTypeGuiUpdater instances for saves, deletes and restores. The base class
 * supplies mSelectedId and InfoEditor. Every update sends the selected id with the info editor's
 * current custom text, and updates differ only in the Delete flag. The updater then stores the
 * record and publishes MaintenanceTypeUpdateEvent with the id, which is how the list views learn
 * of the change.
 */
using System;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlSystem;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    /// <summary>
    /// Maintenance type editor gated by MaintTypes_AddEdit.
    /// </summary>
    public class MaintenanceTypesMainEditorVM : BaseObjectMainEditor
    {
        public MaintenanceTypesMainEditorVM(IDisplayManagerInfo info)
            :base( info, ToolControlSystem.Enums.Permissions.MaintTypes_AddEdit )
        {

        }

        /// <summary>
        /// Returns null when the maintenance type id is not found locally.
        /// </summary>
        protected override ToolControlSystem.Wcf.WcfCustomText GetCustomText( int id )
        {
            // Each lookup opens its own connection, which the using block disposes after
            // CustomText has been read from the item.
            using( var dbConnection = DalFactory.GetDbConnection( Info.DbConnectionString ) )
            {
                dbConnection.Open();

                var item = new WcfMaintenanceTypeGetter( dbConnection ).GetByPrimaryKey( id );
                return item == null ? null : item.CustomText;
            }
        }

        /// <summary>
        /// Sends Delete = true for a delete and Delete = false for a restore.
        /// </summary>
        public override ToolControlGUI.Shared.IGuiUpdaterManager GetUpdateForDeleteOrRestore( bool restore )
        {
            // A new updater is built on every call, and the custom text is read at that moment, so
            // any pending text edits travel with the delete or restore.
            return new MaintenanceTypeGuiUpdater( new WcfMaintenanceType
                                            {
                                                Id = mSelectedId,
                                                CustomText = InfoEditor.GetCustomTextUpdate(),
                                                Delete = !restore,
                                            } );
        }

        /// <summary>
        /// The updater is handed over through the callback instead of being returned, and the
        /// callback runs before this method exits.
        /// </summary>
        public override void GetUpdate( System.Action<Shared.IGuiUpdaterManager> callback )
        {
            
            // Delete is fixed at false here, so an ordinary save also clears the deleted flag on
            // the record it sends.
            callback(new MaintenanceTypeGuiUpdater(
                                            new WcfMaintenanceType
                                            {
                                                Id = mSelectedId,
                                                CustomText = InfoEditor.GetCustomTextUpdate(),
                                                Delete = false,
                                            } )  );
        }
    }
}
