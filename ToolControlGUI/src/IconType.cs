namespace ToolControlGUI
{
    /// <summary>
    /// The icon a message overlay shows beside its text.
    /// </summary>
    public enum IconType
    {
        Error
    }
}
