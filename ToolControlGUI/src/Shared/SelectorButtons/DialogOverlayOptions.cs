namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// Choices for prompts shown through a dialog overlay.
    /// </summary>
    public enum DialogOverlayOptions
    {
        /// <summary>
        /// Presents a prompt with Selecting 'Yes' for saving and
        /// selecting 'No' for discard
        /// </summary>
        SaveChangesPrompt
    }
}
