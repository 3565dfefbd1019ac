/*
 * A WPF user control whose code does nothing beyond loading its XAML markup, so any fields, layout
 * and behaviour are defined there.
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
    /// Interaction logic for PersonalToolInfoEntryView.xaml
    /// </summary>
    public partial class PersonalToolInfoEntryView : System.Windows.Controls.UserControl {
        
        public PersonalToolInfoEntryView() {
            // Must run first in the constructor: it parses the markup and connects the named
            // elements.
            this.InitializeComponent();
        }
    }
}
