/*
 * Code-behind that only loads the control's XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Shared.Images
{
	public partial class MultiImageView : UserControl
    {
		public MultiImageView()
		{
			InitializeComponent();
		}
	}
}
