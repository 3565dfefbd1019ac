/*
 * A WPF user control that only loads its XAML markup on construction, adding no code-behind logic
 * of its own.
 */
namespace ToolControlGUI.Tools.ToolDropOff {
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// Interaction logic for ToolDropOffSelectView.xaml
    /// </summary>
    public partial class ToolDropOffSelectView : System.Windows.Controls.UserControl {
        
        public ToolDropOffSelectView() {
            // Creates the child elements described in the markup; without it the control would
            // render empty.
            this.InitializeComponent();
        }
    }
}
