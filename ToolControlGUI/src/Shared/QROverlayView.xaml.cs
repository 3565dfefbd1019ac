using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Interaction logic for QROverlayView.xaml
	/// </summary>
	public partial class QROverlayView : UserControl
	{
		/// <summary>
		/// View only; the image comes from the bound QrImage.
		/// </summary>
		public QROverlayView()
		{
			InitializeComponent();
		}
	}
}
