namespace ToolControlGUI.HardwareInterfaces
{
    /// <summary>
    /// One identification scan as the listeners publish it (UserScanReceivedEvent): the value read
    /// and where it came from. RepeatedScan marks the same value read again from the same source
    /// while it is still held to the reader.
    /// </summary>
    public class UserScanData
    {
        public UserScanData(string scanValue, UserScanSources scanSource, bool repeatedScan = false)
        {
            ScanValue = scanValue;
            ScanSource = scanSource;
            RepeatedScan = repeatedScan;
        }

        public string ScanValue { get; }

        public UserScanSources ScanSource { get; }

        public bool RepeatedScan { get; }

        public string LogInfo()
        {
            return $"{nameof(ScanValue)} = {ScanValue}; {nameof(ScanSource)} = {ScanSource}; {nameof(RepeatedScan)} = {RepeatedScan}; ";
        }
    }
}
