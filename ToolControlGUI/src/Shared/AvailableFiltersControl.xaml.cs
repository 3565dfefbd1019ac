/*
 * Exposes a list of available filter candidates as a bindable property for the control's XAML
 * content.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.Tools.Filters;

namespace ToolControlGUI.Shared
{
    public partial class AvailableFiltersControl : UserControl
    {
        public List<AbstractFilterCandidate> AvailableFilters
        {
            get { return (List<AbstractFilterCandidate>)GetValue(AvailableFiltersProperty); }
            set { SetValue(AvailableFiltersProperty, value); }
        }
        public static readonly DependencyProperty AvailableFiltersProperty =
            DependencyProperty.Register("AvailableFilters", typeof(List<AbstractFilterCandidate>), typeof(AvailableFiltersControl), new UIPropertyMetadata(null));

        public AvailableFiltersControl()
        {
            // Setting DataContext on the inner content rather than on the control lets the XAML
            // bind to AvailableFilters while callers bind that property from their own inherited
            // DataContext.
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }
    }
}
