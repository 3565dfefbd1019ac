/*
 * Edits a single unit, built the same way as the maintenance type editor. GetCustomText reads the
 * local database by id, and both update paths wrap the selected id and InfoEditor's custom text in
 * a UnitsGuiUpdater. The Delete flag is the only difference between them. The updater stores the
 * unit and publishes UnitUpdateEvent with its id, which UnitsManager listens for.
 */
using System;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlSystem;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.MasterTools.Units
{
    /// <summary>
    /// Unit editor; its permission argument is MaintTypes_AddEdit, not Units_AddEdit.
    /// </summary>
    public class UnitsMainEditorVM : BaseObjectMainEditor
    {
        public UnitsMainEditorVM(IDisplayManagerInfo info)
            :base( info, ToolControlSystem.Enums.Permissions.MaintTypes_AddEdit )
        {

        }

        /// <summary>
        /// Returns null when the unit id is not found in the local database.
        /// </summary>
        protected override ToolControlSystem.Wcf.WcfCustomText GetCustomText( int id )
        {
            // A fresh connection is opened for each lookup and disposed by the using block once
            // CustomText has been taken.
            using( var dbConnection = DalFactory.GetDbConnection( Info.DbConnectionString ) )
            {
                dbConnection.Open();

                var item = new WcfUnitGetter( dbConnection ).GetByPrimaryKey( id );
                return item == null ? null : item.CustomText;
            }
        }

        /// <summary>
        /// Sends Delete = true unless restore is set, with the current custom text.
        /// </summary>
        public override ToolControlGUI.Shared.IGuiUpdaterManager GetUpdateForDeleteOrRestore( bool restore )
        {
            // The custom text is read now, so any unsaved text edits are sent along with the
            // delete or restore.
            return new UnitsGuiUpdater( new WcfUnit
                                            {
                                                Id = mSelectedId,
                                                CustomText = InfoEditor.GetCustomTextUpdate(),
                                                Delete = !restore,
                                            } );
        }

        /// <summary>
        /// The updater is passed to the callback synchronously rather than returned.
        /// </summary>
        public override void GetUpdate( System.Action<Shared.IGuiUpdaterManager> callback )
        {
            // Delete is always false on a save, so saving a unit also clears a previous delete
            // mark.
            callback(new UnitsGuiUpdater(
                                            new WcfUnit
                                            {
                                                Id = mSelectedId,
                                                CustomText = InfoEditor.GetCustomTextUpdate(),
                                                Delete = false,
                                            } ) );
        }
    }
}
