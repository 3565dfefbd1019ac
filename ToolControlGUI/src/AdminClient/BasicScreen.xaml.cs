/*
 * Code-behind for the BasicScreen user control; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.Shared;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Interaction logic for BasicScreen.xaml
    /// </summary>
    public partial class BasicScreen : UserControl
    {
        public BasicScreen()
        {
            InitializeComponent();
        }
    }
}
