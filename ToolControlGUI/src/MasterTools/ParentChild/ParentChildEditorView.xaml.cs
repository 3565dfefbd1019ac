using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.ParentChild
{
	/// <summary>
	/// Interaction logic for ParentChildEditorView.xaml
	/// </summary>
	public partial class ParentChildEditorView : UserControl
	{
		/// <summary>
		/// Code-behind only; the editor's behaviour lives in its view model.
		/// </summary>
		public ParentChildEditorView()
		{
			InitializeComponent();
		}
	}
}
