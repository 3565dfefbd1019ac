using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ToolControlGUI.WpfResources;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// The column of one profile in the permissions grid. A group header row shows the built-in
    /// profile its permissions match, a permission row a checkbox; both are bound to the column's
    /// index of the row and can be changed only while Profiles at that index is being edited. The
    /// header holds the profile name and the edit, copy and delete buttons, which pass the index.
    /// </summary>
    public class ProfilesDataColumn : CustomColumnInfo
    {
        private readonly int mIndex;
        private readonly List<DefaultProfileHeader> mDefaultProfiles;

        public ProfilesDataColumn(WcfProfile profile, int index, List<DefaultProfileHeader> defaultProfiles)
            : base(profile.Name, string.Empty, true, BindingMode.OneTime)
        {
            mIndex = index;
            mDefaultProfiles = defaultProfiles;
        }

        public override DataGridColumn ConstructColumn()
        {
            return new DataGridTemplateColumn
            {
                HeaderTemplate = CreateHeaderTemplate(),
                CellTemplateSelector = new CellTemplateSelector(this)
            };
        }

        private Binding EditingBinding()
        {
            return new Binding(string.Format("DataContext.Profiles[{0}].Editing", mIndex))
            {
                Mode = BindingMode.OneWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1)
            };
        }

        private DataTemplate CreateGroupCellTemplate()
        {
            var comboFactory = new FrameworkElementFactory(typeof(ComboBox));
            comboFactory.SetValue(ItemsControl.ItemsSourceProperty, mDefaultProfiles);
            comboFactory.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(DefaultProfileHeader.DisplayName));
            comboFactory.SetBinding(Selector.SelectedItemProperty, new Binding(string.Format("[{0}]", mIndex))
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            comboFactory.SetBinding(UIElement.IsEnabledProperty, EditingBinding());
            return new DataTemplate { VisualTree = comboFactory };
        }

        private DataTemplate CreatePermissionCellTemplate()
        {
            var checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
            checkBoxFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            checkBoxFactory.SetBinding(ToggleButton.IsCheckedProperty, new Binding(string.Format("[{0}]", mIndex))
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            checkBoxFactory.SetBinding(UIElement.IsEnabledProperty, EditingBinding());
            return new DataTemplate { VisualTree = checkBoxFactory };
        }

        private DataTemplate CreateHeaderTemplate()
        {
            var panelFactory = new FrameworkElementFactory(typeof(StackPanel));
            panelFactory.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1)
            });
            var nameFactory = new FrameworkElementFactory(typeof(TextBlock));
            nameFactory.SetBinding(TextBlock.TextProperty, new Binding(string.Format("Profiles[{0}].DisplayName", mIndex)));
            panelFactory.AppendChild(nameFactory);
            var buttonsFactory = new FrameworkElementFactory(typeof(StackPanel));
            buttonsFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var commands = new[] { ("EditCommand", GUIStrings.Edit), ("NewCommand", GUIStrings.Copy), ("DeleteCommand", GUIStrings.Delete) };
            foreach (var (command, text) in commands)
            {
                var buttonFactory = new FrameworkElementFactory(typeof(Button));
                buttonFactory.SetValue(ContentControl.ContentProperty, text);
                buttonFactory.SetBinding(Button.CommandProperty, new Binding(command));
                buttonFactory.SetValue(Button.CommandParameterProperty, mIndex);
                buttonsFactory.AppendChild(buttonFactory);
            }
            panelFactory.AppendChild(buttonsFactory);
            return new DataTemplate { VisualTree = panelFactory };
        }

        private class CellTemplateSelector : DataTemplateSelector
        {
            private readonly ProfilesDataColumn mColumn;

            public CellTemplateSelector(ProfilesDataColumn column)
            {
                mColumn = column;
            }

            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                return item is GroupHeader ? mColumn.CreateGroupCellTemplate() : mColumn.CreatePermissionCellTemplate();
            }
        }
    }
}
