/*
 * Code-behind that builds the location info editor and marks Return key presses handled in the
 * preview phase, so they do not reach the controls inside.
 */
using ToolControlGUI.Shared;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Locations
{
	/// <summary>
	/// Interaction logic for LocationInfoEditorView.xaml
	/// </summary>
	public partial class LocationInfoEditorView : UserControl
	{
		public LocationInfoEditorView()
		{
			this.InitializeComponent();
		}

		private void OnPreviewKeyDownIgnoreEnter(object sender, KeyEventArgs e)
		{

			if (e.Key == Key.Return)
			{
				e.Handled = true;
			}
		}
	}
}
