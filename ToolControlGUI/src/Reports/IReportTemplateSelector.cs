/*
 * Chooses between two data templates for an item. It walks up the visual tree from the item's
 * container to the enclosing ReportsView. It returns EditTemplate only when that view's ReportsVM
 * reports IsChanged, and LockedTemplate otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolControlGUI.Reports
{
    public class IReportTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LockedTemplate { get; set; }
        public DataTemplate EditTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ReportsView reportsView = null;

            if (item != null)
            {
                reportsView = FindVisualParent<ReportsView>(container);
            }

            // A null item, a container with no ReportsView ancestor, or a null DataContext all end
            // in LockedTemplate.
            if (((ReportsVM)reportsView?.DataContext)?.IsChanged == true)
            {
                return EditTemplate;
            }

            return LockedTemplate;
        }

        /// <summary>
        /// Recursive: it tests the immediate parent, then repeats from that parent, and returns
        /// null once the top of the tree is passed.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
            {
                return null;
            }

            T parent = parentObject as T;

            if (parent != null)
            {
                return parent;
            }
            
            return FindVisualParent<T>(parentObject);
        }
    }
}
