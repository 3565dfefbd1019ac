/*
 * Builds the first, read-only column of the granting grid. It shows each row's profile name
 * through the binding path given at construction. Its header reads as a legend: the top line, with
 * a right arrow, points across to the profile columns, and the lower line, with a down arrow,
 * points down to the rows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfilesGrantingNameColumn : CustomColumnInfo
    {
        /// <summary>
        /// The header text is empty because CreateHeaderTemplate supplies the header. The view
        /// model passes "DisplayName", which matches ProfilesGrantingRow's get-only name.
        /// </summary>
        public ProfilesGrantingNameColumn(string binding)
            : base(string.Empty, binding, true, BindingMode.OneTime)
        {

        }

        public override DataGridColumn ConstructColumn()
        {
            // Cells are read-only, and the name binding uses the base binding mode, which this
            // constructor sets to OneTime. The element style is looked up by resource key; if that
            // resource is not a Style, "as" yields null and the default style applies.
            return new DataGridTextColumn
            {
                HeaderTemplate = CreateHeaderTemplate(),
                Binding = new Binding(BindingTarget) { Mode = mBindingMode },
                ElementStyle = Application.Current.FindResource("AdminDataGridColumnBaseStyle") as Style,
                IsReadOnly = true
            };
        }
        private DataTemplate CreateHeaderTemplate()
        {
            var dockpanelFactory = new FrameworkElementFactory(typeof(DockPanel));
            dockpanelFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            var profileTextBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            profileTextBlockFactory.SetValue(DockPanel.DockProperty, Dock.Top);
            // The ▶ and ▼ arrows pair the text with the column headers and the row names, so a
            // checked cell reads as "column profile can grant row profile".
            profileTextBlockFactory.SetValue(TextBlock.TextProperty, GUIStrings.ProfileThis + " ▶");
            dockpanelFactory.AppendChild(profileTextBlockFactory);
            var separatorFactory = new FrameworkElementFactory(typeof(Separator));
            separatorFactory.SetValue(DockPanel.DockProperty, Dock.Top);
            dockpanelFactory.AppendChild(separatorFactory);
            var grantingTextBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            grantingTextBlockFactory.SetValue(DockPanel.DockProperty, Dock.Top);
            grantingTextBlockFactory.SetValue(TextBlock.TextProperty, GUIStrings.ProfileCanGrant + " ▼");
            dockpanelFactory.AppendChild(grantingTextBlockFactory);
            return new DataTemplate { VisualTree = dockpanelFactory };
        }
    }
}
