/*
 * Holds what every row of the profile permissions grid shares: display text, header flag, group
 * number, owning group header, and a flag that keeps the row hidden.
 */
using Common;

namespace ToolControlGUI.Locations.Profiles
{
	public class BaseRow : NotifyPropertyChangedBase
	{
		public BaseRow(string name, int id, bool isHeader, int groupNum, GroupHeader group, bool alwaysHide = false)
		{
			DisplayName = name;
			Id = id;
			IsHeader = isHeader;
			GroupNum = groupNum;
			GroupHeader = group;
			AlwaysHide = alwaysHide;
		}
		public string DisplayName { get; }
		public int Id { get; }
		public bool IsHeader { get; }
		public int GroupNum { get; }
		public GroupHeader GroupHeader { get; set; }
		public bool AlwaysHide { get; }
	}
}
