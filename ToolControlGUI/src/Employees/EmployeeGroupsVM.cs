/*
 * Backs the group-membership part of the employee editor. For the selected employee, or -1 for a
 * new one, it loads one row per group with an IsMember flag and shows them in a filtered, sorted
 * view. It returns the ticked group ids as update data. Edits are reported through a callback
 * passed into the database query, which sets IsChanged once and raises Changed. Group updates from
 * the event bus reload the view when nothing is changed. Otherwise ConflictingUpdate is raised
 * instead. GetUpdateData returns null while nothing is changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using Common;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public class EmployeeGroupsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
	{
		private CollectionViewSource mProfilePickerCollection;
		private int mSelectedId;
		private readonly Stopwatch mStopWatch = new Stopwatch();
		public event Action Changed;
		public event Action ConflictingUpdate;

		public EmployeeGroupsVM(IDisplayManagerInfo info)
			: base(info)
		{
			// Handlers run on a background thread, and the subscriber is kept alive by the event,
			// so Dispose must unsubscribe to release this instance.
			mInfo.EventManager.GetEvent<GroupUpdateEvent>().Subscribe(OnGroupUpdated, ThreadOption.BackgroundThread, true);
		}

		public override void Dispose()
		{
			mInfo.EventManager.GetEvent<GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);
			base.Dispose();
		}

		protected override void OnFilterRefresh()
		{
			// The null check covers a refresh that arrives before any view has been built.
			ProfilePickerView?.RefreshOnUIThread();
		}

		public string HeaderText => GUIStrings.Group;

		public ICollectionView ProfilePickerView { get; private set; }

		public bool IsChanged { get; set; }

		/// <summary>
		/// The permissions argument is ignored; only the id drives the reload.
		/// </summary>
		public void ChangeSelection(int id, bool[] permissions)
		{
			RefreshDisplay(id);
		}

		public void CreateNew(int locationId, bool[] permissions)
		{
			RefreshDisplay(-1);
		}

		private void RefreshDisplay(int employeeId)
		{
			mSelectedId = employeeId;
			// Resetting before the reload keeps unsaved edits for the previous employee from
			// carrying over to the new one.
			IsChanged = false;
			UpdateCollectionView(employeeId);
		}

		public List<int> GetUpdateData()
		{
			if (!IsChanged)
			{
				return null;
			}
			// The source is read on the UI thread where it was created. Only rows ticked as
			// members give their ids, e.g. rows {3 member, 5 not, 8 member} yield [3, 8].
			return
				ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mProfilePickerCollection.Source as List<ObjectIsMemberDisplay>)
					.Where(obj => obj.IsMember)
					.Select(obj => obj.ObjectId)
					.ToList();
		}

		private void UpdateCollectionView(int employeeId)
		{
			mStopWatch.Restart();
			List<ObjectIsMemberDisplay> items;
			using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				connection.Open();
				items = new EmployeesGroupsDb(connection).GetGroupMembersWithDisplayForEmployee(employeeId,
					mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
			}
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				// The existing sort is captured before the view is replaced, so a user's column
				// sort survives a reload. sort is null only before the first view exists, which
				// selects the ObjectName ascending default.
				var sort = ProfilePickerView?.SortDescriptions.FirstOrDefault();
				mProfilePickerCollection = new CollectionViewSource { Source = items };
				ProfilePickerView = mProfilePickerCollection.View;
				ProfilePickerView.Filter = ListViewFilter;
				// ProfilePickerView has a private setter without notification, so the binding is
				// told of the new view explicitly.
				OnPropertyChanged("ProfilePickerView");
				if (sort != null)
				{
					ProfilePickerView.SortDescriptions.Add(sort.Value);
				}
				else
				{
					ProfilePickerView.SortDescriptions.Add(new SortDescription("ObjectName", ListSortDirection.Ascending));
				}
			});
			Log.Write(string.Format("Build grid took {0} msecs", mStopWatch.ElapsedMilliseconds));
		}

		private bool ListViewFilter(object item)
		{
			var omd = item as ObjectIsMemberDisplay;
			// Rows marked not visible are excluded before the shared text filter is consulted.
			if (omd == null || !omd.IsVisible)
			{
				return false;
			}

			return FilterPredicate(item);
		}

		private void OnSelectionChangedCallback()
		{
			// Changed fires only on the first edit since the last refresh, not on every tick.
			if (!IsChanged)
			{
				IsChanged = true;
				Changed?.Invoke();
			}
		}

		private void OnGroupUpdated(int updatedId)
		{
			// A reload here would discard the unsaved ticks, so the owner is told of the conflict
			// instead. The updated id is ignored: any group update triggers this.
			if (IsChanged)
			{
				ConflictingUpdate?.Invoke();
				return;
			}
			RefreshDisplay(mSelectedId);
		}

	}
}
