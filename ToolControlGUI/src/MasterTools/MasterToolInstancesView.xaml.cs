/*
 * Code-behind for the master tool instances view; its constructor only loads the view's markup
 * through InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using ToolControlSystem;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// Interaction logic for MasterToolInstancesView.xaml
    /// </summary>
    public partial class MasterToolInstancesView : UserControl
    {
        #region Constructor

        public MasterToolInstancesView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
