using System.Windows;
using System.Windows.Controls;


namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Interaction logic for BottomControlOverlayView.xaml
	/// </summary>
	public partial class BottomControlOverlayView : UserControl
	{
		/// <summary>
		/// Content binds to ContentVM on the DataContext, which is expected to be a
		/// BottomControlOverlayVM.
		/// </summary>
		public BottomControlOverlayView()
		{
			InitializeComponent();
		}
	}
}
