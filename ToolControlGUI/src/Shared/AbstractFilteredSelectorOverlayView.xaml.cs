/*
 * Code-behind for the filtered selector overlay, whose constructor only loads the layout declared
 * in its markup.
 */
using System.Windows;
using System.Windows.Controls;


using ToolControlSystem;

using DataGrid = System.Windows.Controls.DataGrid;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Selector = System.Windows.Controls.Primitives.Selector;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Interaction logic for AbstractFilteredSelectorOverlayView.xaml
	/// </summary>
	public partial class AbstractFilteredSelectorOverlayView
	{
		public AbstractFilteredSelectorOverlayView()
		{
			// Loads and connects the elements declared in the paired XAML file.
			InitializeComponent();
		}
	}
}
