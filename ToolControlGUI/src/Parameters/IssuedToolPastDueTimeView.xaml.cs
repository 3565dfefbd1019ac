using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// Logic to format the Issued Tool Past Due Time Length GUI
    /// </summary>
    public partial class IssuedToolPastDueTimeView : UserControl
    {
        public IssuedToolPastDueTimeView()
        {
            InitializeComponent();
        }

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            IssuedToolPastDueTimeVM dataContext = DataContext as IssuedToolPastDueTimeVM;
            // Text that does not parse never reaches the time, so any key press marks the editor
            // changed.
            if (dataContext != null && !dataContext.IsChanged)
            {
                // Set as changed in case the backing store will not properly update
                // These fields do not properly update due to guards on whether or not they are valid integers
                dataContext.IsChanged = true;
            }
        }
    }
}
