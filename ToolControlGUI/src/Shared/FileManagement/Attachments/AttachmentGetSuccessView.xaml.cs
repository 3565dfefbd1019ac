/*
 * Code-behind for the download success overlay. It only loads the XAML markup.
 */
namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AttachmentGetSuccessView.xaml
    /// </summary>
    public partial class AttachmentGetSuccessView : UserControl
    {
        public AttachmentGetSuccessView()
        {
            this.InitializeComponent();
        }
    }
}
