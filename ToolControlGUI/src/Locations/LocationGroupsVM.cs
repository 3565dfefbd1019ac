/*
 * Loads a list of group rows for one selected id, each with a profile picker, and shows them
 * through a filtered, sorted collection view. It also turns the user's picks into profile
 * relations for saving. ChangeSelection and both CreateNew overloads go through RefreshDisplay,
 * which clears IsChanged and reloads the list; CreateNew loads id -1. A callback handed to the
 * database layer marks the view model changed, and GetUpdateData returns data only after that. A
 * group update reloads the list when nothing is pending, or raises ConflictingUpdate when there
 * are unsaved edits.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
	public class LocationGroupsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, ILocationChildEditor
	{
		/// <summary>
		/// Id last passed to RefreshDisplay, reused when a group update forces a reload.
		/// </summary>
		private int mSelectedId;

		private CollectionViewSource mProfilePickerCollection;

		public string HeaderText => ToolControlSystem.LocalizedText.GUIStrings.Group;

		public ICollectionView ProfilePickerView { get; private set; }

		public bool IsChanged { get; set; }

		public event System.Action Changed;

		public event System.Action ConflictingUpdate;

		public LocationGroupsVM(IDisplayManagerInfo info) : base(info)
		{
			// Handlers run on a background thread, so UpdateCollectionView moves its view changes
			// to the UI thread. The strong subscription reference stays until Dispose
			// unsubscribes.
			mInfo.EventManager.GetEvent<GroupUpdateEvent>().Subscribe(OnGroupUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
		}

		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);
			base.Dispose();
		}

		protected override void OnFilterRefresh()
		{
			if (ProfilePickerView == null)
			{
				return;
			}
			BaseThreadHelper.RefreshOnUIThread(ProfilePickerView, true);
		}

		public void ChangeSelection(int id, bool[] permissions)
		{
			RefreshDisplay(id);
		}

		public void CreateNew(int locationId, bool[] permissions)
		{
			RefreshDisplay(-1);
		}

		public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
		{
			RefreshDisplay(-1);
		}

		private void RefreshDisplay(int groupId)
		{
			mSelectedId = groupId;
			IsChanged = false;
			UpdateCollectionView(groupId);
		}

		private void UpdateCollectionView(int locationId)
		{
			List<ObjectProfilePicker> items;
			using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				connection.Open();
				GroupsLocationsProfilesDb lp = new GroupsLocationsProfilesDb(connection);
				items = lp.GetGroupsProfilePickerForLocation(locationId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
			}

			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				// Keeps the user's sort across reloads. On the first load no view exists yet, so
				// the list is sorted by ObjectName ascending.
				SortDescription? curSort = ProfilePickerView?.SortDescriptions.FirstOrDefault();
				mProfilePickerCollection = new CollectionViewSource { Source = items };
				ProfilePickerView = mProfilePickerCollection.View;
				ProfilePickerView.Filter = FilterPredicate;
				OnPropertyChanged("ProfilePickerView");
				if (curSort != null)
				{
					ProfilePickerView.SortDescriptions.Add(curSort.Value);
				}
				else
				{
					ProfilePickerView.SortDescriptions.Add(new SortDescription("ObjectName", ListSortDirection.Ascending));
				}
			});
        }

		public List<WcfProfileRelation> GetUpdateData()
		{
			if (!IsChanged)
			{
				return null;
			}
			// Rows whose picker holds id -1 are left out, so only groups with a chosen profile
			// become relations.
			return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mProfilePickerCollection.Source as List<ObjectProfilePicker>)
				.Where(opp => opp.SelectedProfile.Id != -1)
				.Select(opp => new WcfProfileRelation() { TargetID = opp.ObjectId, ProfileID = opp.SelectedProfile.Id }).ToList();
		}

		private void OnSelectionChangedCallback()
		{
			if (!IsChanged)
			{
				IsChanged = true;
				Changed?.Invoke();
			}
		}

		private void OnGroupUpdated(int updatedId)
		{
			// Reloading now would throw away unsaved picks, so listeners are told about the
			// conflict instead.
			if (IsChanged)
			{
				ConflictingUpdate?.Invoke();
			}
			else
			{
				RefreshDisplay(mSelectedId);
			}
		}
	}
}
