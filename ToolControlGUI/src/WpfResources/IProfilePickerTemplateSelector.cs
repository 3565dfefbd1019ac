/*
 * Picks EditTemplate for IProfilePicker items whose IsEditable is true, and LockedTemplate for
 * everything else, including null and items of other types.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlDatabase.DisplayClasses;

namespace ToolControlGUI.WpfResources
{
    public class IProfilePickerTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LockedTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if ((item as IProfilePicker)?.IsEditable ?? false)
            {
                return EditTemplate;
            }
            return LockedTemplate;
        }
    }
}
