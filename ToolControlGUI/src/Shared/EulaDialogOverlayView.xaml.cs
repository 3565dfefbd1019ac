/*
 * Loads the bundled RTF licence into EulaTextBox by replacing its whole selection with the
 * resource stream, then moves focus to NameTextBox so a name can be typed right away.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class EulaDialogOverlayView : UserControl
    {
        public EulaDialogOverlayView()
        {
            InitializeComponent();
            using (var stream = Application.GetResourceStream(new System.Uri("pack://application:,,,/ToolControlGUI;Component/Resources/EULA.rtf")).Stream)
            {
                EulaTextBox.SelectAll();
                EulaTextBox.Selection.Load(stream, DataFormats.Rtf);
            }
            NameTextBox.Focus();
        }
    }
}
