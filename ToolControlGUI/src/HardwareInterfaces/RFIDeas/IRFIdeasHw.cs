/*
 * Declares the operations a reader hardware wrapper exposes: connecting, choosing the active
 * device by index, reading and setting its user ID, and reading card ID bits and bytes.
 */
using System.Text;

namespace ToolControlGUI.HardwareInterfaces.RFIDeas
{
    internal interface IRFIdeasHw
    {
        bool Connect();

        void Disconnect();

        string GetLibraryVersion();

        string GetGeneralDeviceLogInfo();

        int GetDeviceCount();

        void SetActiveDevice(short index);

        int GetDeviceUserID();

        void SetDeviceUserID(short newUserID);

        /// <summary>
        /// Writes reader configuration into the supplied StringBuilder, and the flag asks for a
        /// BadgeFormatter as well.
        /// </summary>
        BadgeFormatter LogReaderConfigInfo(bool createBadgeFormatter, StringBuilder sb);

        int GetLastLibraryError();

        int GetIdNumBitsLegacy(short maxBufferSize);

        int GetIdNumBits(short maxBufferSize);

        byte GetIdByte(short index);

        char GetPartNumberChar(ushort index);

        bool LoadConfigFromFile(string filePath);

        bool SupportsLoadConfigFromFile { get; }
    }
}
