/*
 * Models one group of the permissions grid: a header row that owns its permission rows and, for
 * each profile column, the default profile that column currently matches. Columns are addressed by
 * an integer key. AddProfile appends one selection here and one value in each child, so key k
 * means the same column everywhere, and ClearAllProfiles resets both sides together. Choosing a
 * default through the indexer pushes its values down into the children. Editing a child calls back
 * into EvaluateDefaultProfileSelected, which picks a selection again from the children's current
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
	public class GroupHeader : BaseRow
	{
		public List<PermRow> Children { get; } = new List<PermRow>();
		/// <summary>
		/// One entry per profile column, kept in step with each child's EnabledPermissions list.
		/// </summary>
		private List<DefaultProfileHeader> ProfileSelections { get; } = new List<DefaultProfileHeader>();
		/// <summary>
		/// Shared default list, in priority order; an entry whose Profile is null stands for a
		/// custom profile and stops any search through the list.
		/// </summary>
		private readonly IReadOnlyList<DefaultProfileHeader> mDefaultProfileList;
		/// <summary>
		/// Header rows use id -1 and start with no owning header; GroupBuilder then sets the header
		/// as its own owner.
		/// </summary>
		private GroupHeader(string name, int groupId, List<DefaultProfileHeader> defaultProfiles) : base(name, -1, true, groupId, null)
		{
			mDefaultProfileList = defaultProfiles;
		}
		private bool mIsExpanded = false;
		public bool IsExpanded
		{
			get => mIsExpanded;
			set
			{
				mIsExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}
		public static GroupHeader GroupBuilder(string name, int groupId, List<Permissions> childPermissions, List<DefaultProfileHeader> defaultProfiles)
		{
			var ret = new GroupHeader(name, groupId, defaultProfiles);
			// Pointing the header at itself lets code that reads row.GroupHeader, such as the
			// expand toggle, treat header rows and permission rows alike.
			ret.GroupHeader = ret;
			// Turns each permission value into its display text for the current UI culture.
			var converter = TypeDescriptor.GetConverter(typeof(Permissions));
			foreach (var perm in childPermissions)
			{
				ret.Children.Add(new PermRow(perm, converter.ConvertToString(null, CultureInfo.CurrentUICulture, perm), ret));
			}
			return ret;
		}
		public static void AppendStatusPermsToGroupHeader(GroupHeader groupHeader, List<WcfStatusType> statusTypes)
		{
			// Each status type gets consecutive permission values counted from these bases, in Id
			// order. For example, sorted status ids 1, 2, 3 map to Base, Base+1, Base+2 for both
			// set and clear.
			var setPermType = Permissions.ResourcesSetToolStatusBase;
			var clearPermType = Permissions.ResourcesClearToolStatusBase;

			foreach (var status in statusTypes.OrderBy(st => st.Id))
			{
				var name = status.NameText.ToString();
				groupHeader.Children.Add(new PermRow(setPermType++, $"{name} {GUIStrings.Set}", groupHeader, status.Protected));
				// The set row is hidden for every protected status; the clear row is hidden for
				// protected statuses other than InUse and UsageCompleted.
				groupHeader.Children.Add(new PermRow(clearPermType++, $"{name} {GUIStrings.Clear}", groupHeader, (status.Protected && (status.Id != (int)ToolStatuses.InUse && status.Id != (int)ToolStatuses.UsageCompleted))));
			}
		}

		/// <summary>
		/// Setting a column's default copies that default's values into every child for that
		/// column. A custom entry leaves the children as they are.
		/// </summary>
		public DefaultProfileHeader this[int key]
		{
			get => ProfileSelections[key];
			set
			{
				ProfileSelections[key] = value;

				foreach (var child in Children)
				{
					child.GroupDefaultProfileChanged(key, value);
				}
			}
		}

		/// <summary>
		/// Walks the defaults in list order, starting with entry 0 as the fallback. A default wins
		/// only if its Allowed value equals the child's value for every child in this group. The
		/// first entry with a null Profile ends the walk, so with a list that ends in a custom
		/// entry, a column matching no default becomes custom.
		/// </summary>
		public void EvaluateDefaultProfileSelected(int key)
		{
			DefaultProfileHeader evaluatedProfile = mDefaultProfileList[0];
			for (int i = 0; i < mDefaultProfileList.Count; i++)
			{
				if (mDefaultProfileList[i].Profile != null)//default profiles
				{
					var permsMatch = true;
					foreach (var child in Children)
					{
						if (child.EnabledPermissions[key] != Array.Find(mDefaultProfileList[i].Profile.Permissions, (p) => p.Task == child.PermType).Allowed)
						{
							permsMatch = false;
						}
					}
					if (!permsMatch)
					{
						continue;//go to the next profile on the list
					}

					evaluatedProfile = mDefaultProfileList[i];
					break;//found a match
				}
				else//custom profile
				{
					evaluatedProfile = mDefaultProfileList[i];
					break;
				}
			}
			ProfileSelections[key] = evaluatedProfile;
			// "Item[]" tells bindings on the indexer to read every key again.
			OnPropertyChanged("Item[]");
		}

		/// <summary>
		/// A protected profile is first matched to a default by name, ignoring case. Any other
		/// profile, or one with no name match, is compared permission by permission, as in
		/// EvaluateDefaultProfileSelected. The children then each get one value, keeping the column
		/// aligned.
		/// </summary>
		public void AddProfile(WcfProfile profile)
		{
			DefaultProfileHeader profileDefaultMatch = null;
			if (profile.Protected)
			{
				profileDefaultMatch = mDefaultProfileList.FirstOrDefault(dl => string.Equals(dl.DisplayName, profile.Name, StringComparison.OrdinalIgnoreCase));
			}
			if (profileDefaultMatch != null)
				ProfileSelections.Add(profileDefaultMatch);
			else
			{
				for (int i = 0; i < mDefaultProfileList.Count; i++)
				{
					if (mDefaultProfileList[i].Profile != null)//default profiles
					{
						var permsMatch = true;
						foreach (var child in Children)
						{
							if (Array.Find(profile.Permissions, (p) => p.Task == child.PermType).Allowed != Array.Find(mDefaultProfileList[i].Profile.Permissions, (p) => p.Task == child.PermType).Allowed)
							{
								permsMatch = false;
							}
						}
						if (!permsMatch)
						{
							continue;//go to the next profile on the list
						}

						profileDefaultMatch = mDefaultProfileList[i];
						break;//found a match
					}
					else//custom profile
					{
						profileDefaultMatch = mDefaultProfileList[i];
						break;
					}
				}

				ProfileSelections.Add(profileDefaultMatch);
			}
			foreach (var child in Children)
			{
				child.AddProfile(profile);
			}
		}

		public void ClearAllProfiles()
		{
			ProfileSelections.Clear();
			foreach (var child in Children)
			{
				child.ClearAllProfiles();
			}
		}
	}
}
