/*
 * Exposes an Overlay dependency property and makes the view itself the data context of its root
 * content, so the XAML binds to Overlay on this view.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class OverlayManagerView : UserControl
    {
        public static DependencyProperty OverlayProperty = DependencyProperty.Register("Overlay", typeof(OverlayManager), typeof(OverlayManagerView), new UIPropertyMetadata(null));

        public OverlayManagerView()
        {
            // This must come first, so that Content exists before the next line sets its
            // DataContext.
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        public OverlayManager Overlay
        {
            get { return (OverlayManager) GetValue(OverlayProperty); }
            set { SetValue(OverlayProperty, value); }
        }
    }
}
