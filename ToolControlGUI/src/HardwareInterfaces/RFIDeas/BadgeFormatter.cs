using System.Numerics;

namespace ToolControlGUI.HardwareInterfaces.RFIDeas
{
    /// <summary>
    /// Turns the raw bits a badge reader read from a card into the badge number, as the reader's
    /// configuration describes the card format: the parity bits at both ends are dropped, the low
    /// idBitCount bits that remain are the card number and the bits above them the facility code.
    /// The badge number is the card number alone (stripFacilityCode) or the facility code and the
    /// card number with the delimiter between them, each zero-padded to its display length. A read
    /// too short to hold the parity and card number bits is refused.
    /// </summary>
    public class BadgeFormatter
    {
        private readonly int mLeadParityBitCount;
        private readonly int mTrailParityBitCount;
        private readonly int mIdBitCount;
        private readonly bool mStripFacilityCode;
        private readonly string mDelimiter;
        private readonly int mFacilityCodeDisplayLength;
        private readonly int mIdDisplayLength;

        public BadgeFormatter(int leadParityBitCount, int trailParityBitCount, int idBitCount, bool stripFacilityCode, string delimiter,
            int facilityCodeDisplayLength, int idDisplayLength)
        {
            mLeadParityBitCount = leadParityBitCount;
            mTrailParityBitCount = trailParityBitCount;
            mIdBitCount = idBitCount;
            mStripFacilityCode = stripFacilityCode;
            mDelimiter = delimiter ?? string.Empty;
            mFacilityCodeDisplayLength = facilityCodeDisplayLength;
            mIdDisplayLength = idDisplayLength;
        }

        /// <summary>
        /// idBytes holds the bits read, least significant byte first. Returns null when the read
        /// is refused.
        /// </summary>
        public UserScanData GetScanData(byte[] idBytes, int numBits, bool repeatedScan = false)
        {
            int dataBitCount = numBits - mLeadParityBitCount - mTrailParityBitCount;
            if (idBytes == null || numBits <= 0 || idBytes.Length * 8 < numBits || dataBitCount < mIdBitCount || mIdBitCount <= 0)
            {
                return null;
            }

            var unsignedBytes = new byte[idBytes.Length + 1];
            idBytes.CopyTo(unsignedBytes, 0);
            BigInteger data = (new BigInteger(unsignedBytes) >> mTrailParityBitCount) & ((BigInteger.One << dataBitCount) - 1);
            BigInteger id = data & ((BigInteger.One << mIdBitCount) - 1);
            BigInteger facilityCode = data >> mIdBitCount;

            string badge = id.ToString().PadLeft(mIdDisplayLength, '0');
            if (!mStripFacilityCode)
            {
                badge = facilityCode.ToString().PadLeft(mFacilityCodeDisplayLength, '0') + mDelimiter + badge;
            }
            return new UserScanData(badge, UserScanSources.RfIdeasBadgeReader, repeatedScan);
        }
    }
}
