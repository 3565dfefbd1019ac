using System.Windows.Controls;

namespace ToolControlDevice.SetupWizard
{
    /// <summary>
    /// Interaction logic for LanguageSelectView.xaml
    /// </summary>
    public partial class LanguageSelectView : UserControl
    {
        /// <summary>
        /// View for LanguageSelectVM. The markup defines no content of its own.
        /// </summary>
        public LanguageSelectView()
        {
            InitializeComponent();
        }
    }
}
