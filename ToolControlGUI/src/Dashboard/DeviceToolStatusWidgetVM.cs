using System.Data.Common;
using ToolControlDatabase.Update;
using ToolControlGUI.Tools;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Shows tool status through the shared tool list manager rather than querying the database
    /// itself.
    /// </summary>
    public class DeviceToolStatusWidgetVM : AbstractDashboardWidget
    {
        public DeviceToolStatusWidgetVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride)
        {
            ToolListManager = info.ToolListManager;
        }

        /// <summary>
        /// Nothing to release: the widget subscribes to no events and owns no resources.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// The database connection and temp data are not used; a refresh only re-binds to the
        /// current tool list manager.
        /// </summary>
        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
            // Theoretically it is possible for the tool list manager portion of our info to be swapped out while an instance of this widget is loaded
            // This may have side effects or cause issues if left stale so double check, we don't do the same for the kits manager because there are no
            // real side effects associated with it since it is more just a tool dispenser & the lists live elsewhere
            if (ToolListManager != mInfo.ToolListManager)
            {
                ToolListManager = mInfo.ToolListManager;
                OnPropertyChanged(nameof(ToolListManager));
            }
        }

        // For binding default work location type definitions to the appropriate screen object for the VM when displaying individual tool info
        public IAbstractToolInventoryListVM ToolListManager { get; private set; }
    }
}
