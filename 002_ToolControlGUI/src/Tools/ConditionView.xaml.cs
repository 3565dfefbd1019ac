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
        /// Default metadata is null for a bool property, so register a real default before
        /// depending on reads without a binding.
        /// </summary>
        public static DependencyProperty ShowOkayProperty =
			DependencyProperty.Register("ShowOkay", typeof(bool), typeof(ConditionView), new UIPropertyMetadata(null));
		public bool ShowOkay
		{
			get { return (bool)GetValue(ShowOkayProperty); }
			set { SetValue(ShowOkayProperty, value); }
		}

		public static DependencyProperty ConditionViewConditionProperty =
			DependencyProperty.Register("ConditionViewCondition", typeof(ConditionViewTypes), typeof(ConditionView), new UIPropertyMetadata(null));
		public ConditionViewTypes ConditionViewCondition
		{
			get { return (ConditionViewTypes)GetValue(ConditionViewConditionProperty); }
			set { SetValue(ConditionViewConditionProperty, value); }
		}

		public ConditionView()
		{
			InitializeComponent();
			(this.Content as FrameworkElement).DataContext = this;
		}
	}
}
