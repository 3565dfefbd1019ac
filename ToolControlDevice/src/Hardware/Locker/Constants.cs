namespace ToolControlDevice.Hardware.Locker
{
    public enum LockerSummaryScreenResponses
    {
        Accept,
        Rescan,
        Reopen,
        Timeout,
    }

    public enum LockerSummaryScreenFilterSelect
    {
        CurrentSessionIssued,
        CurrentSessionReturned,
        RemainingIssuedTools,
    }
}
