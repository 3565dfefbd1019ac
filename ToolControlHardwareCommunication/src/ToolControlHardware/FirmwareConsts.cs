using System;

namespace ToolControlHardware
{
    /// <summary>
    /// Expected firmware values that boot status replies are compared against; each version and
    /// checksum is a 16-bit value.
    /// </summary>
    public static class FirmwareConsts
    {
        /// <summary>
        /// Correct camera firmware version.
        /// </summary>
        public static UInt16 CameraVersion
        {
            get { return 0x0236; /* 566 */ }
        }

        /// <summary>
        /// Correct camera firmware checksum.
        /// </summary>
		public static UInt16 CameraChecksum
        {
            get { return 0xABE0; /* 44000 */ }
        }

		/// <summary>
		/// Expected lock board firmware version.
		/// </summary>
		public static UInt16 LockBoardVersion
        {
            get { return 0x802F; /* 32815 */ }
        }

		/// <summary>
		/// Expected lock board firmware checksum.
		/// </summary>
		public static UInt16 LockBoardChecksum
        {
            get { return 0x293C; /* 10556 */ }
        }

        /// <summary>
        /// Expected battery control firmware version.
        /// </summary>
        public static UInt16 BatteryControlVersion
        {
            get { return 0x800F; /* 32783 */ }
        }

        /// <summary>
        /// Expected battery control firmware checksum.
        /// </summary>
        public static UInt16 BatteryControlChecksum
        {
            get { return 0xC478; /* 50296 */ }
        }

        /// <summary>
        /// Expected lock board raspberry pi firmware version.  The top 4 bits
        /// should indicate the Raspberry Pi.
        /// </summary>
        public static UInt16 LockBoardPiVersion
        {
            get { return 0x9001; /* 36865 */ }
        }

        /// <summary>
        /// Expected lock board raspberry pi firmware checksum.  For now checksum
        /// will always be the version number.
        /// </summary>
        public static UInt16 LockBoardPiCheckSum
        {
            // Kept tied to LockBoardPiVersion so that IsLockBoardPi's checksum == version rule
            // holds for the expected values.
            get { return LockBoardPiVersion; }
        }

        /// <summary>
        /// Compares the version and checksum of a lock board with the expected values.
        /// NOTE: Since during the upgrade of the firmware by us, we still need to talk
        /// with the lock board, we compare the version and checksum.
        /// </summary>
        public static bool IsLockBoardPi(UInt16 version, UInt16 checksum)
        {
            // Only versions whose top 4 bits are 0x9 count as a Pi image, e.g. 0x9001 matches but
            // 0x802F does not; the mask drops the low 12 bits before comparing.
            if ((version & 0xF000) == 0x9000)
            {
                // A Pi image is accepted only when its checksum equals its version, matching
                // LockBoardPiCheckSum, so 0x9001 with checksum 0x9001 is true and any other
                // checksum is false.
                return checksum == version;
            }

            return false;
        }
    }
}
