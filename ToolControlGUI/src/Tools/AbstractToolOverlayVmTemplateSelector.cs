using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools {
	/// <summary>
	/// Chose what kind of template to use to display this instance
	/// </summary>
	/// <seealso cref="System.Windows.Controls.DataTemplateSelector" />
	public class AbstractToolOverlayVmTemplateSelector : DataTemplateSelector {
		/// <summary>
		/// the template to use if we are item context menu and want standard stuff
		/// </summary>
		public DataTemplate
			StandardTemplate { get; set; }

		/// <summary>
		/// the template to use if only the status may be edited
		/// </summary>
		public DataTemplate
			StatusOnlyTemplate { get; set; }

		/// <summary>
		/// the template to use if we want a device overlay with only info
		/// </summary>
		public DataTemplate
			InfoOnlyTemplate { get; set; }

		/// <summary>
		/// choose which template to use
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			AbstractToolOverlayVM vm = item as AbstractToolOverlayVM;
			// A view model of another type, or null, falls back to the standard template.
			// InfoOnlyTemplate is never chosen here.
			if (vm != null && vm.StatusEditOnly) {
				return StatusOnlyTemplate;
			}

			return StandardTemplate;
		} //SelectTemplate ()
	} //AbstractToolOverlayVmTemplateSelector
} //ToolControlGUI.Tools
