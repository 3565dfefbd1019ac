/*
 * A WPF control that exposes the ToolChange and Condition dependency properties for a host to
 * bind. Its root content uses the control itself as DataContext, so inner XAML bindings read these
 * properties and not the inherited context.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ParentChild {
    public partial class ChildConditionView : UserControl {
        /// <summary>
        /// The registered name is "ToolChange", not the field's name, so bindings and XAML
        /// attributes must use "ToolChange".
        /// </summary>
        public static DependencyProperty ToolChangeVmProperty = DependencyProperty.Register("ToolChange", typeof(ToolChangeVM), typeof(ChildConditionView));
        public ToolChangeVM ToolChange {
            get { return (ToolChangeVM)GetValue(ToolChangeVmProperty); }
            set { SetValue(ToolChangeVmProperty, value); }
        }

        public static DependencyProperty ConditionProperty = DependencyProperty.Register("Condition", typeof(ChildConditions), typeof(ChildConditionView));
        public ChildConditions Condition {
            get { return (ChildConditions)GetValue(ConditionProperty); }
            set { SetValue(ConditionProperty, value); }
        }

        public ChildConditionView () {
            // This must run first, because Content is only populated once the XAML has loaded.
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }
    }
}
