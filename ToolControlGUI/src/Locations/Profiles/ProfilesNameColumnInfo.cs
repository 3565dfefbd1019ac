/*
 * Describes the profile name column: a template column whose cell template is chosen row by row by
 * ProfileNameTemplateSelector.
 */
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Profiles
{
	public class ProfilesNameColumnInfo : CustomColumnInfo
	{
		public ProfilesNameColumnInfo() : base(GUIStrings.Name, string.Empty, true, BindingMode.OneTime)
		{ }
		public override DataGridColumn ConstructColumn()
		{
			return new DataGridTemplateColumn()
			{
				Header = Header,
				CellTemplateSelector = new ProfileNameTemplateSelector()
			};
		}
	}
}
