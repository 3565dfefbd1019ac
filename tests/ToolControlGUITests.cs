using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.HardwareInterfaces.RFIDeas;
using Xunit;

namespace Tests
{
    public partial class ToolControlGUITests
    {
        // ---- badge scans ----

        [Fact]
        public void BadgeReadBecomesItsScanAndAShortReadIsRefused()
        {
            // A 26-bit card: a parity bit, facility code 12 (8 bits), card number 3456 (16 bits), a
            // parity bit; the reader hands the bits least significant byte first.
            int raw = (1 << 25) | (12 << 17) | (3456 << 1) | 1;
            byte[] idBytes = { (byte)raw, (byte)(raw >> 8), (byte)(raw >> 16), (byte)(raw >> 24) };
            var formatter = new BadgeFormatter(1, 1, 16, false, ":", 3, 5);

            UserScanData scan = formatter.GetScanData(idBytes, 26);

            Assert.Equal("012:03456", scan.ScanValue);
            Assert.Equal(UserScanSources.RfIdeasBadgeReader, scan.ScanSource);
            Assert.False(scan.RepeatedScan);
            Assert.Equal("03456", new BadgeFormatter(1, 1, 16, true, ":", 3, 5).GetScanData(idBytes, 26).ScanValue);
            // 12 bits leave no room for the 16-bit card number between the parity bits.
            Assert.Null(formatter.GetScanData(idBytes, 12));
        }
    }
}
