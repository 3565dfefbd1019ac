using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// Name cell of the profile permissions grid: a group header is a button that opens or closes
    /// its group (ExpandCommand of the grid's view model), a permission row is its name, indented.
    /// </summary>
    public class ProfileNameTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is GroupHeader)
            {
                var buttonFactory = new FrameworkElementFactory(typeof(Button));
                buttonFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                buttonFactory.SetBinding(ContentControl.ContentProperty, new Binding(nameof(BaseRow.DisplayName)));
                buttonFactory.SetBinding(Button.CommandProperty, new Binding("DataContext.ExpandCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1)
                });
                buttonFactory.SetBinding(Button.CommandParameterProperty, new Binding());
                return new DataTemplate { VisualTree = buttonFactory };
            }
            var textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(20, 0, 0, 0));
            textFactory.SetBinding(TextBlock.TextProperty, new Binding(nameof(BaseRow.DisplayName)));
            return new DataTemplate { VisualTree = textFactory };
        }
    }
}
