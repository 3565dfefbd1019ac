/*
 * Event handlers for a shared resource dictionary. Marking Enter handled in the preview stage
 * stops it from reaching the target control.
 */
using System.Windows;
using System.Windows.Input;

namespace ToolControlGUI.Tools
{
    public partial class ToolEventHandlers : ResourceDictionary
    {
        public void OnPreviewKeyDownIgnoreEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                e.Handled = true;
        }
    }
}
