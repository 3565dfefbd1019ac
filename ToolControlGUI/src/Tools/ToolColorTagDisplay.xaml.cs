/*
 * Hosts a colour-tag display whose inner XAML binds to the control's own nullable ColorTagValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolColorTagDisplay.xaml
    /// </summary>
    public partial class ToolColorTagDisplay : UserControl
    {
        public static DependencyProperty ColorTagValueProperty =
            DependencyProperty.Register("ColorTagValue", typeof(int?), typeof(ToolColorTagDisplay),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Setting the root content's DataContext to the control lets the inner bindings reach
        /// ColorTagValue. The control itself keeps the DataContext it inherits from its parent. The
        /// root content must be a FrameworkElement, otherwise the cast yields null and the
        /// assignment throws.
        /// </summary>
        public ToolColorTagDisplay()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        public int? ColorTagValue
        {
            get => (int?)GetValue(ColorTagValueProperty);
            set => SetValue(ColorTagValueProperty, value);
        }
    }
}
