/*
 * Passes the tree view's selection to the display manager set as data context. A selected node
 * that is not an IScreenObject clears the selection, and any other kind of data context is
 * ignored.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Interaction logic for BasicScreenTree.xaml
    /// </summary>
    public partial class BasicScreenTree : UserControl
    {
        public BasicScreenTree()
        {
            InitializeComponent();
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is AbstractAdminDisplayManager displayManager)
            {
                displayManager.SelectedScreenObject = e.NewValue as IScreenObject;
            }
        }
    }
}
