namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interface for device that we can get a tool 'list' from
    /// </summary>
    public interface IToolGridDevice
    {
        /// <summary>
        /// Heading shown above the tool grid.
        /// </summary>
        string PrimaryHeader { get; }
    }
}
