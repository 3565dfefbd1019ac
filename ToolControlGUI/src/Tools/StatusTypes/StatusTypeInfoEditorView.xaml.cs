/*
 * Code-behind for the status type info editor view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.StatusTypes
{
	public partial class StatusTypeInfoEditorView : UserControl
	{
		public StatusTypeInfoEditorView()
		{
			InitializeComponent();
		}
	}
}
