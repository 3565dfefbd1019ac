/*
 * Exposes an ActiveFilters collection view as a bindable property for the control's XAML content.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class ActiveFiltersControl : UserControl
    {
        public ICollectionView ActiveFilters
        {
            get { return (ICollectionView)GetValue(ActiveFiltersProperty); }
            set { SetValue(ActiveFiltersProperty, value); }
        }
        public static readonly DependencyProperty ActiveFiltersProperty =
            DependencyProperty.Register("ActiveFilters", typeof(ICollectionView), typeof(ActiveFiltersControl), new UIPropertyMetadata(null));

        public ActiveFiltersControl()
        {
            // The inner content binds to this control while the control's own DataContext stays
            // inherited, so callers can still bind ActiveFilters from their view model.
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }
    }
}
