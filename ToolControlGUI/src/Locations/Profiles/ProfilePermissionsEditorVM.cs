/*
 * Backs the profile permissions grid. Rows are group headers followed by their permission rows.
 * Columns are a name column, then one column per active profile: unprotected profiles by name,
 * then protected ones in default priority order. Column k maps to Profiles[k], each row's
 * EnabledPermissions[k] and each header's selection k, because AddProfileColumn adds all of them
 * in one step. New, Edit and Delete mark a single profile and set IsChanged. GetUpdate turns the
 * marked profile into an update, and ClearChanges reloads everything from the database. Profile
 * update events arrive on a background thread and are handled under a lock.
 */
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Constants;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.WpfResources;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
	public class ProfilePermissionsEditorVM : AbstractMainEditorVM
	{
		private bool mCanEditInfo;
		public bool CanEditInfo
		{
			get => mCanEditInfo;
			set
			{
				mCanEditInfo = value;
				OnPropertyChanged(nameof(CanEditInfo));
			}
		}
		public ICollectionView ScreenObjectCollectionView { get; private set; }
		public ObservableCollectionRange<CustomColumnInfo> DataColumns { get; } = new ObservableCollectionRange<CustomColumnInfo>();
		public List<ProfileEntry> Profiles { get; } = new List<ProfileEntry>();
		public List<DefaultProfileHeader> DefaultProfiles { get; } = new List<DefaultProfileHeader>();
		/// <summary>
		/// Flat list of every header and permission row; it is the view's source, and the view's
		/// sorting decides display order.
		/// </summary>
		private readonly List<BaseRow> AllPermissions = new List<BaseRow>();
		private readonly List<GroupHeader> GroupItems;
		private readonly object mUpdateLockObject = new object();
		/// <summary>
		/// True while a copied profile has been added but not saved; RefreshFromUpdate uses it to
		/// decide whether to show a reminder.
		/// </summary>
		private bool mAddingNewProfile;

		private readonly Func<bool> mGetParentIsChangedCallback;
		public ProfilePermissionsEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, 0, true)
		{
			mGetParentIsChangedCallback = isChangedCallback;
			List<WcfStatusType> statusTypes;
			using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				// Combined permissions are indexed by Permissions value at the root location; this
				// flag decides whether profiles can be edited here.
				CanEditInfo = new ProfileDb(conn).GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[(int)Permissions.RestrictProfilesEmployeesTabProfilePermissions];
				statusTypes = new WcfStatusTypeGetter(conn).GetAll();
			}
			// The default list must be filled before RefreshProfiles runs, because AddProfile
			// matches each profile against it.
			SetupDefaultProfiles();
			ExpandCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileExpandCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (a) => { return true; },
				ExecuteDelegate = (a) => { ExecuteExpandCommand(a); }
			};
			NewCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileNewCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (o) => { return ModifyCommandsCanExecute(); },
				ExecuteDelegate = (a) => { NewCommandExecute(a); }
			};

			EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileEditCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (o) => { return ModifyCommandsCanExecute(); },
				ExecuteDelegate = (a) => { EditCommandExecute(a); }
			};

			DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileDeleteCommand, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = (o) => { return ModifyCommandsCanExecute(); },
				ExecuteDelegate = (a) => { DeleteCommandExecute(a); }
			};
			// GroupItems must exist before RefreshProfiles, which clears and fills every group.
			GroupItems = ConstructGroupHeaderList(DefaultProfiles, statusTypes);
			foreach (var group in GroupItems)
			{
				AllPermissions.Add(group);
				AllPermissions.AddRange(group.Children);
			}
			RefreshProfiles();
			// The view sorts by group number, then puts the header first (descending on a bool
			// puts true first), then orders rows by name. For example, group 2's header is
			// followed by its rows in alphabetical order.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
				() =>
				{
					ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(AllPermissions);
					ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription(nameof(BaseRow.GroupNum), ListSortDirection.Ascending));
					ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription(nameof(BaseRow.IsHeader), ListSortDirection.Descending));
					ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription(nameof(BaseRow.DisplayName), ListSortDirection.Ascending));
					ScreenObjectCollectionView.Filter = DataRowFilter;
				});
			ScreenObjectCollectionView.RefreshOnUIThread();
			// The last argument keeps a strong reference to the handler, so Dispose must
			// unsubscribe.
			Info.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfileUpdate, ThreadOption.BackgroundThread, true);
		}

		public override void Dispose()
		{
			Info.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdate);
			base.Dispose();
		}

		/// <summary>
		/// Group numbers run from 0 to 7 in call order, and this becomes display order because the
		/// view sorts on GroupNum. Only the status group gets the per-status permissions appended.
		/// </summary>
		public static List<GroupHeader> ConstructGroupHeaderList(List<DefaultProfileHeader> defaultProfiles, List<WcfStatusType> statusTypes)
		{
			List<GroupHeader> ret = new List<GroupHeader>();
			int groupNum = 0;
			ret.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_EmployeesTab, groupNum++, PermissionsGroupings.EmployeeGroupPermissions, defaultProfiles));
			ret.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_LocationsTab, groupNum++, PermissionsGroupings.LocationGroupPermissions, defaultProfiles));
			ret.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_GroupsTab, groupNum++, PermissionsGroupings.GroupGroupPermissions, defaultProfiles));
			ret.Add(GroupHeader.GroupBuilder(GUIStrings.Devices, groupNum++, PermissionsGroupings.DeviceAccessGroupPermissions, defaultProfiles));
			var statusGroup = GroupHeader.GroupBuilder(GUIStrings.Status, groupNum++, PermissionsGroupings.ToolStatusGroupPermissions, defaultProfiles);
			GroupHeader.AppendStatusPermsToGroupHeader(statusGroup, statusTypes);
			ret.Add(statusGroup);
			ret.Add(GroupHeader.GroupBuilder(GUIStrings.SystemConfiguration, groupNum++, PermissionsGroupings.SystemGroupPermissions, defaultProfiles));
			ret.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_ToolsTab, groupNum++, PermissionsGroupings.ToolGroupPermissions, defaultProfiles));
			ret.Add(GroupHeader.GroupBuilder(GUIStrings.Reports, groupNum++, PermissionsGroupings.ReportsGroupPermissions, defaultProfiles));
			return ret;
		}
		private void OnProfileUpdate(int id)
		{
			lock (mUpdateLockObject)
				RefreshFromUpdate(id);
		}
		/// <summary>
		/// The grid is simply reloaded if either the parent or this editor has no pending changes.
		/// A warning is shown first only if a new copy was pending, this editor changed and the
		/// parent did not. When both have changes, the grid reloads only if the updated profile is
		/// the one being edited, and a warning is shown first; other updates are ignored.
		/// </summary>
		private void RefreshFromUpdate(int id)
		{
			if ((!mGetParentIsChangedCallback()) || (!IsChanged))
			{
				if ((mAddingNewProfile) && (!mGetParentIsChangedCallback()) && (IsChanged))
					new MessageOverlayVM(GUIStrings.Warning + ": " + GUIStrings.ProfileGrantingReminder, Info).Launch();
				ClearChanges();
				return;
			}
			var currentEditor = Profiles.FirstOrDefault(p => p.Id == id);
			if (currentEditor != null && currentEditor.Editing)
			{
				new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
				ClearChanges();
			}
		}

		public override void ClearChanges()
		{
			RefreshProfiles();
			IsChanged = false;
			mAddingNewProfile = false;
		}

		/// <summary>
		/// Objects that are not rows, and rows marked AlwaysHide, are hidden. Headers are always
		/// shown, and permission rows only while their group is expanded.
		/// </summary>
		private bool DataRowFilter(object obj)
		{
			var row = obj as BaseRow;
			if (row == null)
				return false;

			if (row.AlwaysHide)
				return false;

			if (row.IsHeader)
				return true;

			return row.GroupHeader?.IsExpanded ?? false;
		}

		/// <summary>
		/// Builds the list as (None) at index 0, then each default found in priority order, then
		/// (Custom) with a null profile. For example, three priority names with the second missing
		/// give None 0, A 1, C 2, Custom 3. The indexes are counted this way so they stay
		/// contiguous when a name is missing.
		/// </summary>
		private void SetupDefaultProfiles()
		{
			DefaultProfiles.Clear();
			DefaultProfiles.Add(new DefaultProfileHeader($@"({GUIStrings.None})", 0, ProfileDefaults.NoAccessProfile.Generator()));
			int defaultProfileIndex = 1;
			foreach (var profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
			{
				var match = ProfileDefaults.ProtectedNameCreators.FirstOrDefault(p => string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
				if (match != null)
				{
					DefaultProfiles.Add(new DefaultProfileHeader(match.Name, defaultProfileIndex, match.Generator()));
					defaultProfileIndex++;
				}
				else
					Log.Write(Log.Type.ERROR, $"{profileName} not found");
			}
			DefaultProfiles.Add(new DefaultProfileHeader($@"({GUIStrings.Custom})", defaultProfileIndex, null));
		}

		/// <summary>
		/// Rebuilds columns, entries and every row's column values from the active profiles in the
		/// database. A protected profile whose name is not in the priority list gets no column.
		/// </summary>
		private void RefreshProfiles()
		{
			List<WcfProfile> dbProfiles;
			using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				dbProfiles = new WcfProfileGetter(conn).FilterByActive();
			}
			Profiles.Clear();
			DataColumns.Clear();
			foreach (var group in GroupItems)
			{
				group.ClearAllProfiles();
			}
			DataColumns.Add(new ProfilesNameColumnInfo());
			foreach (var profile in dbProfiles.Where(p => !p.Protected).OrderBy(p => p.Name))
			{
				AddProfileColumn(profile);
			}
			foreach (var profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
			{
				var dbProfile = dbProfiles.FirstOrDefault(p => string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
				if (dbProfile != null)
				{
					AddProfileColumn(dbProfile);
				}
				else
					Log.Write(Log.Type.ERROR, $"{profileName} not found");
			}
		}

		private void AddProfileColumn(WcfProfile profile)
		{
			// For example, with the name column and two profile columns already present, the new
			// column gets index 2. That is also its index in Profiles and in each row's
			// EnabledPermissions after the adds below.
			int columnIndex = DataColumns.Count - 1;//subtract 1 for name column

			foreach (var group in GroupItems)
			{
				group.AddProfile(profile);
			}
			Profiles.Add(new ProfileEntry(profile));
			DataColumns.Add(new ProfilesDataColumn(profile, columnIndex, DefaultProfiles));//since this holds a reference to the list we can just keep using it before the wrappers are set
		}

		#region Commands

		public ICommand ExpandCommand { get; }
		public ICommand DeleteCommand { get; }
		public ICommand NewCommand { get; }
		public ICommand EditCommand { get; }

		/// <summary>
		/// Blocking these while changes are pending keeps at most one profile marked, which
		/// GetUpdate relies on.
		/// </summary>
		private bool ModifyCommandsCanExecute()
		{
			return (CanEditInfo && !IsChanged);
		}

		private void ExecuteExpandCommand(object target)
		{
			var row = target as BaseRow;
			if (row != null)
			{
				// For a header row this toggles the header itself; for a permission row it toggles
				// the owning group. The view then refreshes so the filter runs again.
				row.GroupHeader.IsExpanded = !row.GroupHeader.IsExpanded;
				ScreenObjectCollectionView.RefreshOnUIThread();
			}
		}

		private void EditCommandExecute(object x)
		{
			// The command parameter is the profile column index into Profiles.
			var rowNum = (int)x;
			Profiles[rowNum].Editing = true;
			IsChanged = true;
			Log.Write($@"Profile {Profiles[rowNum].DisplayName} entering edit mode");
		}
		private void NewCommandExecute(object x)
		{
			var rowNum = (int)x;
			var origProfile = Profiles[rowNum];
			WcfProfile clone;
			using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				// The copy is read again from the database, then given Id -1, an unprotected flag
				// and a renamed name. It is appended as the last column, which is why
				// Profiles.Last() is the new entry.
				clone = new WcfProfileGetter(conn).GetByPrimaryKey(origProfile.Id);
			}
			clone.Name += " -copy";
			clone.Id = -1;
			clone.Protected = false;
			AddProfileColumn(clone);
			Profiles.Last().Editing = true;
			IsChanged = true;
			mAddingNewProfile = true;
			Log.Write($@"Profile {origProfile.DisplayName} copied for new");
		}
		private void DeleteCommandExecute(object x)
		{
			var rowNum = (int)x;
			var prof = Profiles[rowNum];
			prof.Deleting = true;
			IsChanged = true;
			Log.Write($@"Profile {prof.DisplayName} marked for deletion");
		}
		#endregion

		public override void GetUpdate(Action<IGuiUpdaterManager> callback)
		{
			// Only the first profile marked for editing or deletion is sent. Its position in
			// Profiles is its column index for every permission row.
			var edit = Profiles.FirstOrDefault(p => p.Editing || p.Deleting);
			if (edit != null)
			{
				int profileColumnIndex = Profiles.IndexOf(edit);
				var newProfile = new WcfProfile()
				{
					Name = edit.DisplayName,
					Id = edit.Id,
					Protected = edit.Protected,
					Delete = edit.Deleting,
					Permissions = AllPermissions.Where(p => !p.IsHeader).Select(p => ((PermRow)p).GetPermissionForColumnIndex(profileColumnIndex)).ToArray()
				};
				callback(new ProfilesGuiUpdater(newProfile));
			}
			else
			{
				Log.Write(Log.Type.ERROR, "Could not find profile with Editing flag set");
				callback(null);
			}
		}

		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			throw new NotImplementedException();
		}

		protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
		{
			throw new NotImplementedException();
		}

		public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
		{
			throw new NotImplementedException();
		}
	}
}
