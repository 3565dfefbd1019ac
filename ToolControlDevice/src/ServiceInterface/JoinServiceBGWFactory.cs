/*
 * Builds the background worker that runs a device's join to the service, choosing the worker class
 * from the device location's type. Each supported type gets its own subclass of
 * AbstractJoinServiceBGW, built from the same four arguments, and callers work with the result
 * only through that base type.
 */
using ToolControlSystem.Enums;

namespace ToolControlDevice.ServiceInterface
{
    public static class JoinServiceBGWFactory
    {
        /// <summary>
        /// Chooses the join worker from the device's location type. Service and robotic-cell types
        /// throw NotSupportedException, and any type without a case throws NotImplementedException.
        /// </summary>
        public static AbstractJoinServiceBGW Get(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
        {
            // Only the location type picks the worker; the serial number, join info and restart
            // flag go unchanged to the chosen constructor.
            switch (info.DeviceLocation.LocationType)
            {
                case LocationTypes.OpticalToolBox:
                    return new OpticalToolboxJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case LocationTypes.RfidCabinet:
                    return new RfidCabinetJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case LocationTypes.ToolCrib:
                    return new ToolCribJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case LocationTypes.WarehouseService:
                case LocationTypes.ArchiveService:
                case LocationTypes.RoboticCell:
                    // The message is the type's enum name, so a log shows which location type was
                    // refused.
                    throw new System.NotSupportedException(info.DeviceLocation.LocationType.ToString());
                default:
                    throw new System.NotImplementedException(info.DeviceLocation.LocationType.ToString());
            }
        }
    }
}
