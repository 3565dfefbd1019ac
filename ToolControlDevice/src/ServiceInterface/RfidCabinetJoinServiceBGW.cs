/*
 * Join worker for RFID cabinets that only forwards its constructor arguments to the base join
 * worker.
 */
namespace ToolControlDevice.ServiceInterface
{
    public class RfidCabinetJoinServiceBGW : AbstractJoinServiceBGW
    {
        public RfidCabinetJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired) 
            : base(info, deviceSerialNumber, joinInfo, restartRequired) { }
    }
}
