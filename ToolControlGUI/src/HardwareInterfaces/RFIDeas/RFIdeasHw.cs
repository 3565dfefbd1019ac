// Stand-in for the badge reader SDK (pcProx) that the reader wrapper calls; the SDK and a reader
// are not on this machine. Connect finds no reader, so the badge scanner stays idle.
using System.Text;

namespace ToolControlGUI.HardwareInterfaces.RFIDeas
{
    internal class RFIdeasHw : IRFIdeasHw
    {
        public bool Connect() => false;

        public void Disconnect()
        {
        }

        public string GetLibraryVersion() => string.Empty;

        public string GetGeneralDeviceLogInfo() => "No badge reader";

        public int GetDeviceCount() => 0;

        public void SetActiveDevice(short index)
        {
        }

        public int GetDeviceUserID() => 0;

        public void SetDeviceUserID(short newUserID)
        {
        }

        public BadgeFormatter LogReaderConfigInfo(bool createBadgeFormatter, StringBuilder sb)
        {
            sb.AppendLine(GetGeneralDeviceLogInfo());
            return null;
        }

        public int GetLastLibraryError() => 0;

        public int GetIdNumBitsLegacy(short maxBufferSize) => 0;

        public int GetIdNumBits(short maxBufferSize) => 0;

        public byte GetIdByte(short index) => 0;

        public char GetPartNumberChar(ushort index) => '\0';

        public bool LoadConfigFromFile(string filePath) => false;

        public bool SupportsLoadConfigFromFile => false;
    }
}
