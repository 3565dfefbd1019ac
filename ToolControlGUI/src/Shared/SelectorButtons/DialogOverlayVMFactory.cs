using System;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// Builds the dialog overlays of the standard prompts.
    /// </summary>
    public static class DialogOverlayVMFactory
    {
        /// <summary>
        /// SaveChangesPrompt: the callback gets true when the user discards the changes and false
        /// when the user returns to them.
        /// </summary>
        public static DialogOverlayVM Create(DialogOverlayOptions option, IDisplayManagerInfo info, Action<bool> callback)
        {
            switch (option)
            {
                case DialogOverlayOptions.SaveChangesPrompt:
                    return new DialogOverlayVM(GUIStrings.UnsavedChangesWarning, info, callback, GUIStrings.UnsavedChangesDiscardOption, GUIStrings.UnsavedChangesReturnOption);
                default:
                    throw new NotImplementedException(option.ToString());
            }
        }
    }
}
