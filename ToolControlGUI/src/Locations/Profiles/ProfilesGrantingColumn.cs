/*
 * Builds, entirely in code, the WPF DataGrid column for one granting profile. Each cell holds a
 * checkbox bound to the row's indexer at this column's index. The header shows the profile name,
 * an edit button and an "editing" label. The checkbox's enabled state, the green frame and the
 * label all follow Profiles[index].Editing on the view model that is the DataGrid's DataContext.
 * For a protected profile, the cell also shows a padlock on protected rows and combines the row's
 * Protected flag into the enabled state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlGUI.WpfResources;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfilesGrantingColumn : CustomColumnInfo
    {
        /// <summary>
        /// The position shared by this column, the view model's Profiles list and each row's
        /// EnabledGrantings. It is used in every binding path built here.
        /// </summary>
        private readonly int mIndex;
        /// <summary>
        /// Decides in ConstructColumn whether cells get the padlock and the combined enabled
        /// binding, or a plain checkbox.
        /// </summary>
        private readonly bool mProtectedColumn;

        public ProfilesGrantingColumn(WcfProfile profile, int index)
            : base(profile.Name, string.Empty, true, BindingMode.OneTime)
        {
            mIndex = index;
            mProtectedColumn = profile.Protected;
        }

        public override DataGridColumn ConstructColumn()
        {
            // the checkbox is only enabled while the profile of the column is being edited
            // in a protected column, rows of protected profiles show a padlock and stay disabled
            var cellTemplate = new DataTemplate();
            // A Grid is used so the padlock image and the checkbox can overlap in the same cell.
            var cellGridFactory = new FrameworkElementFactory(typeof(Grid));
            if (mProtectedColumn)
            {
                FrameworkElementFactory padlockImageFactory = new FrameworkElementFactory(typeof(Image));
                padlockImageFactory.SetValue(Image.SourceProperty, Application.Current.FindResource("Padlock"));
                padlockImageFactory.SetValue(Image.StretchProperty, Stretch.UniformToFill);
                padlockImageFactory.SetValue(FrameworkElement.HeightProperty, 20d);
                padlockImageFactory.SetValue(FrameworkElement.WidthProperty, 20d);
                padlockImageFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                // The padlock follows the row's own Protected flag, so in a protected column it
                // appears only on rows of protected profiles.
                padlockImageFactory.SetBinding(UIElement.VisibilityProperty, new Binding("Protected") { Converter = new ToolControlGUI.WpfResources.Converters.BooleanToVisibilityConverter() });
                cellGridFactory.AppendChild(padlockImageFactory);
                var checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
                checkBoxFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                checkBoxFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                // The path "[n]" calls ProfilesGrantingRow's indexer. TwoWay with PropertyChanged
                // writes each click straight into EnabledGrantings[n], which GetUpdate later
                // reads.
                checkBoxFactory.SetBinding(ToggleButton.IsCheckedProperty, new Binding(string.Format("[{0}]", mIndex))
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });  // otherwise it doesn't work
                // OnlyFirstIsTrueConverter receives two values in this order: the column's Editing
                // flag, then the row's Protected flag.
                var isEnabledBinding = new MultiBinding { Converter = new OnlyFirstIsTrueConverter() };
                // The cell's DataContext is the row, so the binding climbs to the DataGrid to
                // reach the view model's Profiles list.
                isEnabledBinding.Bindings.Add(new Binding(string.Format("DataContext.Profiles[{0}].Editing", mIndex))
                {
                    Mode = BindingMode.OneWay,
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(System.Windows.Controls.DataGrid), 1)
                });
                isEnabledBinding.Bindings.Add(new Binding("Protected"));
                checkBoxFactory.SetBinding(UIElement.IsEnabledProperty, isEnabledBinding);
                cellGridFactory.AppendChild(checkBoxFactory);
                cellTemplate.VisualTree = cellGridFactory;
            }
            else
            {
                var checkBoxFactory = new FrameworkElementFactory(typeof(CheckBox));
                checkBoxFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                checkBoxFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                checkBoxFactory.SetBinding(ToggleButton.IsCheckedProperty, new Binding(string.Format("[{0}]", mIndex))
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });  // otherwise it doesn't work
                // Without a protection check, the checkbox is enabled exactly while this column's
                // profile is in edit mode.
                checkBoxFactory.SetBinding(UIElement.IsEnabledProperty, new Binding(string.Format("DataContext.Profiles[{0}].Editing", mIndex))
                {
                    Mode = BindingMode.OneWay,
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(System.Windows.Controls.DataGrid), 1)
                });
                cellTemplate.VisualTree = checkBoxFactory;
            }
            // Stretching the header content lets the header Border's green frame fill the whole
            // header cell.
            var headerStyle = new Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));
            // the following is a heritable editing indicator. Note: It does not work for datagridcheckboxcolumn
            var innerCellStyle = new Style { TargetType = typeof(Control) };
            // FallbackValue false keeps the trigger off while the ancestor binding cannot resolve,
            // so no frame shows.
            var innerCellTrigger = new DataTrigger
            {
                Binding = new Binding(string.Format("DataContext.Profiles[{0}].Editing", mIndex))
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(System.Windows.Controls.DataGrid), 1),
                    FallbackValue = false
                },
                Value = true
            };
            innerCellTrigger.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Colors.Green)));
            // Only the left and right sides are drawn on cells. Together with the header's top and
            // side border, this outlines the whole column in green while it is being edited.
            innerCellTrigger.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(4, 0, 4, 0)));
            innerCellStyle.Triggers.Add(innerCellTrigger);
            return new System.Windows.Controls.DataGridTemplateColumn
            {
                HeaderTemplate = CreateHeaderTemplate(mIndex),
                HeaderStyle = headerStyle,
                CellTemplate = cellTemplate,
                CellStyle = innerCellStyle
            };
        }


        /// <summary>
        /// Header bindings are written against the view model, not the row, so the outer Border
        /// rebinds its DataContext to the DataGrid's DataContext.
        /// </summary>
        private DataTemplate CreateHeaderTemplate(int index)
        {
            var headerContainerFactory = new FrameworkElementFactory(typeof(Border));
            headerContainerFactory.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(System.Windows.Controls.DataGrid), 1)
            });
            headerContainerFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            headerContainerFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            var style = new Style { TargetType = typeof(Border) };
            style.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0)));
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0)));
            var trigger = new DataTrigger
            {
                Binding = new Binding(string.Format("Profiles[{0}].Editing", index)),
                Value = true
            };
            trigger.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Colors.Green)));
            trigger.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(4, 4, 4, 0)));
            // While editing, the header draws a green top and sides of width 4, and its margin is
            // widened outward by 5 on each side.
            trigger.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(-5)));
            style.Triggers.Add(trigger);
            headerContainerFactory.SetValue(FrameworkElement.StyleProperty, style);
            var dockpanelFactory = new FrameworkElementFactory(typeof(DockPanel));
            var headerTextBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            headerTextBlockFactory.SetValue(DockPanel.DockProperty, Dock.Top);
            headerTextBlockFactory.SetBinding(TextBlock.TextProperty, new Binding(string.Format("Profiles[{0}].DisplayName", index)));
            dockpanelFactory.AppendChild(headerTextBlockFactory);
            // control block at the bottom
            var controlBarFactory = new FrameworkElementFactory(typeof(StackPanel));
            controlBarFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            controlBarFactory.SetValue(DockPanel.DockProperty, Dock.Bottom);
            // The edit bar hides whenever the view model has pending changes, so only one column
            // can start editing at a time.
            controlBarFactory.SetBinding(UIElement.VisibilityProperty, new Binding("IsChanged") { Converter = new InvertedBooleanToVisibilityConverter() });
            var editButtonFactory = new FrameworkElementFactory(typeof(Button));
            editButtonFactory.SetValue(FrameworkElement.StyleProperty, Application.Current.FindResource("EditButtonStyle"));
            editButtonFactory.SetBinding(Button.CommandProperty, new Binding("EditCommand"));
            // Set as a plain int because EditCommandExecute casts the parameter straight to int.
            editButtonFactory.SetValue(Button.CommandParameterProperty, index);
            controlBarFactory.AppendChild(editButtonFactory);
            dockpanelFactory.AppendChild(controlBarFactory);
            // editing label
            var editingBorderFactory = new FrameworkElementFactory(typeof(TextBlock));
            editingBorderFactory.SetValue(DockPanel.DockProperty, Dock.Bottom);
            editingBorderFactory.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
            editingBorderFactory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.Green));
            editingBorderFactory.SetValue(TextBlock.TextProperty, GUIStrings.Editing);
            // The italic "editing" label appears only under the header of the profile that is in
            // edit mode.
            editingBorderFactory.SetBinding(UIElement.VisibilityProperty, new Binding(string.Format("Profiles[{0}].Editing", index)) { Converter = new ToolControlGUI.WpfResources.Converters.BooleanToVisibilityConverter() });
            dockpanelFactory.AppendChild(editingBorderFactory);
            
            headerContainerFactory.AppendChild(dockpanelFactory);
            return new DataTemplate { VisualTree = headerContainerFactory };
        }
    }
}
