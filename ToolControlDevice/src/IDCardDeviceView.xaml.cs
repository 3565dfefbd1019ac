using System.Windows.Controls;

namespace ToolControlDevice
{
    /// <summary>
    /// Interaction logic for IdCardDeviceView.xaml
    /// </summary>
    public partial class IdCardDeviceView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the empty XAML markup, so the view has no content of its own.
        /// </summary>
        public IdCardDeviceView()
        {
            InitializeComponent();
        }

    }
}
