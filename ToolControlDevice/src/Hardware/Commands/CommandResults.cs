namespace ToolControlDevice.Hardware.Commands
{
    public enum CommandResults
    {
        Success,
        Timeout,
        Error,
        FatalError,
    }
}
