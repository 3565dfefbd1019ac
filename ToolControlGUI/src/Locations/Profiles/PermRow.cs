/*
 * Models one permission row: EnabledPermissions holds, by column index, whether each profile
 * allows this permission. Editing a cell through the indexer makes the owning group header choose
 * that column's default again. A default picked on the header comes back in through
 * GroupDefaultProfileChanged, which overwrites the cell and notifies bindings.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
	public class PermRow : BaseRow
	{
		public List<bool> EnabledPermissions { get; } = new List<bool>();
		public PermRow(Permissions type, string displayName, GroupHeader header, bool hidden = false) : base(displayName, -1, false, header.GroupNum, header, hidden)
		{
			PermType = type;
		}
		public Permissions PermType { get; }
		public bool this[int key]
		{
			get => EnabledPermissions[key];
			set
			{
				EnabledPermissions[key] = value;
				GroupHeader.EvaluateDefaultProfileSelected(key);
			}
		}

		public WcfPermission GetPermissionForColumnIndex(int index)
		{
			return new WcfPermission(PermType, EnabledPermissions[index]);
		}

		public void AddProfile(WcfProfile profile)
		{
			// Looks up this row's permission inside the profile and stores its Allowed flag as the
			// next column.
			var prof = Array.Find(profile.Permissions, (p) => p.Task == PermType).Allowed;
			EnabledPermissions.Add(prof);
		}

		public void ClearAllProfiles()
		{
			EnabledPermissions.Clear();
		}
		public void GroupDefaultProfileChanged(int key, DefaultProfileHeader newDefault)
		{
			if (newDefault.Profile != null)//if it's null it's custom, don't change
			{
				EnabledPermissions[key] = Array.Find(newDefault.Profile.Permissions, (p) => p.Task == PermType).Allowed;
				OnPropertyChanged("Item[]");
			}
		}
	}
}
