using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    public partial class ToolResponsibilityTransferVM
    {
        /// <summary>
        /// Runs the transfer: the tools are released from the source to the administrative
        /// location above the destination's device (under the transferring employee), and then
        /// requested from there into the destination. Each step runs the updater on this device's
        /// database when the step's device is this device, otherwise through the service.
        /// </summary>
        public void Execute()
        {
            using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                var locationGetter = new WcfLocationGetter(connection);
                var locationTree = new LocationTreeDb(connection);
                mSourceLocation = locationGetter.GetByPrimaryKey(mSourceLocationId);
                mSourceLocationName = mSourceLocation.Name;
                mDestinationLocationName = locationGetter.GetByPrimaryKey(mDestinationLocationId).Name;
                mDestinationDeviceId = locationTree.GetDeviceAncestorId(mDestinationLocationId);
                mDestinationDeviceParentId = locationTree.GetAdminAncestorId(mDestinationDeviceId);
                mTransferringLocationName = locationGetter.GetByPrimaryKey(mDestinationDeviceParentId).Name;
                mLocalLocationId = new WcfDeviceGetter(connection).GetForCurrentDevice()?.InventoryLocationId;
            }

            ReleaseTools();
        }
    }
}
