using System.Windows;
using System.Windows.Controls;

using ToolControlSystem;
using ToolControlSystem.Enums;

using FrameworkElement = System.Windows.FrameworkElement;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Interaction logic for IdCardMiniView.xaml
	/// </summary>
	public partial class IdCardMiniView : UserControl
	{
		/// <summary>
		/// Represents a smaller view of an Id Card for use in something like an Employee card view
		/// </summary>
		public IdCardMiniView()
		{
			InitializeComponent();
		}
	}
}
