/*
 * Code-behind that only loads the status list layout defined in the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Dashboard
{
   /// <summary>
   /// Interaction logic for StatusListWidgetView.xaml
   /// </summary>
   public partial class StatusListWidgetView : UserControl
   {
        public StatusListWidgetView()
        {
            InitializeComponent();
        }
    }
}
