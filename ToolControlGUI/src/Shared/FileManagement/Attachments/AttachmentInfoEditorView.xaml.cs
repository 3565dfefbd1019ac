/*
 * Code-behind for the attachment name and description editor. It only loads the XAML markup.
 */
namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AttachmentInfoEditorView.xaml
    /// </summary>
    public partial class AttachmentInfoEditorView : UserControl
    {
        public AttachmentInfoEditorView()
        {
            this.InitializeComponent();
        }
    }
}
