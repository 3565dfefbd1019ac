/*
 * Holds a device's boot-status reply: the mode it reports, its firmware version, and a stored and
 * a calculated checksum. The values are either decoded from a 7-byte payload or set directly, and
 * LogInfo formats them as one line in hex.
 */
using System;
using Common;

namespace ToolControlHardware.Communication.Commands
{

    /// <summary>
    /// describes the response to be checked/verify on a boot mode status request.
    /// it will contain the "current" boot status.
    /// it will contain the version of firmware, and checksum of it.
    /// </summary>
    public class BootStatusResponse
    {
        public BootModeStatusValues BootModeStatus
        {
            get;
            private set;
        }

        public UInt16 Version
        {
            get;
            private set;
        }

        public UInt16 StoredChecksum
        {
            get;
            private set;
        }

        public UInt16 CalculatedChecksum
        {
            get;
            private set;
        }

        public enum BootModeStatusValues
        {
            ApplicationMode,
            BootMode
        }

        public BootStatusResponse(byte[] payload)
        {
            // Any other length is logged with the payload in hex and rejected with
            // ArgumentException, so a decoded object always has all four fields filled.
            if (payload.Length != 7){
                Log.Write(Log.Type.ERROR, "Expected payload length 7, got " + payload.ToHexString());
                throw new ArgumentException("invalid payload received");
            }

            // Byte 0 is cast straight to the enum: 0 is ApplicationMode and 1 is BootMode, and any
            // other byte becomes an unnamed enum value rather than an error.
            this.BootModeStatus = (BootModeStatusValues)payload[0];
            // Each 16-bit field is read low byte first, so bytes 0x36 then 0x02 give 0x0236. The
            // calculated checksum sits at bytes 3–4, before the stored one at bytes 5–6.
            this.Version = (UInt16)(payload[1] + (payload[2] << 8));
            this.CalculatedChecksum = (UInt16)(payload[3] + (payload[4] << 8));
            this.StoredChecksum = (UInt16)(payload[5] + (payload[6] << 8));
        }

        /// <summary>
        /// Takes the stored checksum before the calculated one, which is the reverse of their order
        /// in the payload.
        /// </summary>
        public BootStatusResponse(BootModeStatusValues status, UInt16 version, UInt16 storedChecksum, UInt16 calculatedChecksum)
        {
            this.BootModeStatus = status;
            this.Version = version;
            this.CalculatedChecksum = calculatedChecksum;
            this.StoredChecksum = storedChecksum;
        }

        public string LogInfo()
        {
            // X2 sets a minimum of two hex digits, so a 16-bit value prints with up to four digits
            // and no leading zeros; 0x0236 prints as 236.
            return "BootModeStatus=" + this.BootModeStatus.ToString()
                + "; Version=" + this.Version.ToString("X2")
                + "; StoredChecksum=" + this.StoredChecksum.ToString("X2")
                + "; CalculatedChecksum=" + this.CalculatedChecksum.ToString("X2");
        }
    }
}
