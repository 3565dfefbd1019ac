namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ToolboxHeightSelectorView.xaml
	/// </summary>
	public partial class ToolboxHeightSelectorView : UserControl
	{
		public ToolboxHeightSelectorView()
		{
			this.InitializeComponent();
		}
	}
}
