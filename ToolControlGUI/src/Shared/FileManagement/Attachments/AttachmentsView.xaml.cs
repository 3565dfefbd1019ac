/*
 * Code-behind for the attachments list panel. It only loads the XAML markup.
 */
namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AttachmentsView.xaml
    /// </summary>
    public partial class AttachmentsView : UserControl
    {
        public AttachmentsView()
        {
            this.InitializeComponent();
        }
    }
}
