/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
namespace ToolControlGUI.Reports
{
	public partial class ReportsView: UserControl
	{
		public ReportsView()
		{
			InitializeComponent();
		}
	}
}
