/*
 * A WPF user control with no logic in code; its content and behaviour come from its XAML markup,
 * which the constructor loads.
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
    /// Interaction logic for DropOffReasonSelectView.xaml
    /// </summary>
    public partial class DropOffReasonSelectView : System.Windows.Controls.UserControl {
        
        public DropOffReasonSelectView() {
            // Builds the element tree from the markup; named elements stay null until this
            // returns.
            this.InitializeComponent();
        }
    }
}
