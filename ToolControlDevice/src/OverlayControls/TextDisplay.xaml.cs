/*
 * Code-behind for the text display view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// Description for TextDisplay.
    /// </summary>
    public partial class TextDisplay : UserControl
    {
        public TextDisplay()
        {
            InitializeComponent();
        }
    }
}
