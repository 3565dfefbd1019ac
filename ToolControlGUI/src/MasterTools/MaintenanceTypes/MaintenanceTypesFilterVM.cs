/*
 * Feeds a combo-box filter with maintenance types read straight from the database, opening a fresh
 * connection for each query. The base class is given the MaintenanceTypeUpdateEvent. GetAllItems
 * loads the whole list and GetUpdatedItem reloads one item by its id.
 */
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using System.Collections.Generic;
using System.Data.Common;


namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public class MaintenanceTypesFilterVM : AbstractComboBoxFilterVM
    {
        public MaintenanceTypesFilterVM( IDisplayManagerInfo info, System.Action changed )
            : base( info, changed, info.EventManager.GetEvent<MaintenanceTypeUpdateEvent>() )
        {

        }

        protected override IEnumerable<IScreenObject> GetAllItems()
        {
            using( var dbConnection = DalFactory.GetDbConnection( mInfo.DbConnectionString ) )
            {
                // The connection must be opened before the getter uses it; the using block
                // disposes it when the method returns.
                dbConnection.Open();
                var getter = new WcfMaintenanceTypeGetter( dbConnection );
                return getter.GetAll();
            }
        }

        protected override IScreenObject GetUpdatedItem( int itemId)
        {
            using( var dbConnection = DalFactory.GetDbConnection( mInfo.DbConnectionString ) )
            {
                dbConnection.Open();
                var getter = new WcfMaintenanceTypeGetter( dbConnection );
                return getter.GetByPrimaryKey( itemId );
            }
        }
    }
}
