/*
 * A WPF user control that exposes a flag and a condition value as dependency properties, so
 * outside XAML can bind them, and points its own content's DataContext at itself so its inner
 * bindings read these properties.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools
{
	/// <summary>
	/// Interaction logic for ConditionView.xaml
	/// </summary>
	public partial class ConditionView : UserControl
	{
        /// <summary>
        /// A value-type property needs a default of its own type; false until bound.
        /// </summary>
        public static DependencyProperty ShowOkayProperty =
			DependencyProperty.Register("ShowOkay", typeof(bool), typeof(ConditionView), new UIPropertyMetadata(false));
		public bool ShowOkay
		{
			get { return (bool)GetValue(ShowOkayProperty); }
			set { SetValue(ShowOkayProperty, value); }
		}

		/// <summary>
		/// Defaults to NoCondition until a value is set or bound.
		/// </summary>
		public static DependencyProperty ConditionViewConditionProperty =
			DependencyProperty.Register("ConditionViewCondition", typeof(ConditionViewTypes), typeof(ConditionView), new UIPropertyMetadata(ConditionViewTypes.NoCondition));
		public ConditionViewTypes ConditionViewCondition
		{
			get { return (ConditionViewTypes)GetValue(ConditionViewConditionProperty); }
			set { SetValue(ConditionViewConditionProperty, value); }
		}

		public ConditionView()
		{
			// Content exists only after the XAML is loaded, so InitializeComponent must run before
			// the next line. Setting DataContext on the content rather than on the control leaves
			// the control's inherited context for bindings placed on it from outside.
			InitializeComponent();
			(this.Content as FrameworkElement).DataContext = this;
		}
	}
}
