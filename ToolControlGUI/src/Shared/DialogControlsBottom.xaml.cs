/*
 * A bottom row of dialog controls whose Finish and Cancel commands are dependency properties that
 * a host can set or bind. The control becomes the DataContext of its inner content rather than of
 * itself. The XAML inside can then bind to these properties, while the host's bindings keep the
 * inherited context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ToolControlGUI.Shared
{
	public partial class DialogControlsBottom : UserControl
	{
		public static readonly DependencyProperty FinishCommandProperty = DependencyProperty.Register("FinishCommand",
																									  typeof(ICommand),
																									  typeof(DialogControlsBottom));

		public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand",
																									  typeof(ICommand),
																									  typeof(DialogControlsBottom));

		public DialogControlsBottom()
		{
			InitializeComponent();
			(Content as FrameworkElement).DataContext = this;
		}

		public ICommand FinishCommand
		{
			get => (ICommand)GetValue(FinishCommandProperty);
			set => SetValue(FinishCommandProperty, value);
		}

		public ICommand CancelCommand
		{
			get => (ICommand)GetValue(CancelCommandProperty);
			set => SetValue(CancelCommandProperty, value);
		}
	}
}
