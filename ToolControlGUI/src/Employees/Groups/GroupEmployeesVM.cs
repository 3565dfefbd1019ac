/*
 * Supplies the employee-membership list for a group editor. Selecting a group, or starting a new
 * one, loads every employee from the database with a flag for whether they belong to the group,
 * and shows the list in a filtered, sorted view. A permission check against the group's home
 * location decides the editing flag handed to that loader, along with a callback through which row
 * edits set IsChanged and raise Changed once. GetUpdateData returns the checked employee ids.
 * Employee update events reload the list, or raise ConflictingUpdate instead while edits are
 * pending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupEmployeesVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        #region Content Properties

        /// <summary>
        /// Holds the current member list as its Source. It is replaced on every reload, and
        /// GetUpdateData reads that Source back on the UI thread.
        /// </summary>
        private System.Windows.Data.CollectionViewSource mProfilePickerCollection;

        #endregion

        /// <summary>
        /// Id of the group now shown, or -1 for a new group. It is kept so an external employee
        /// update can reload the same group.
        /// </summary>
        private int mSelectedId;

        /// <summary>
        /// Raised at most once per loaded list, on the first edit, because
        /// OnSelectionChangedCallback returns early once IsChanged is set.
        /// </summary>
        public event Action Changed;
        /// <summary>
        /// Raised in place of a reload when an employee update arrives while edits are pending, so
        /// the unsaved membership choices are not overwritten.
        /// </summary>
        public event Action ConflictingUpdate;

        public string HeaderText => ToolControlSystem.LocalizedText.GUIStrings.Employee;

        public System.ComponentModel.ICollectionView ProfilePickerView { get; private set; }

        /// <summary>
        /// Cleared on every reload and set by the first edit callback; while it is false,
        /// GetUpdateData returns null.
        /// </summary>
        public bool IsChanged { get; set; }

        public GroupEmployeesVM(IDisplayManagerInfo info) : base(info)
        {
            // The handler runs on a background thread, and the final true keeps a strong reference
            // to it, so Dispose must unsubscribe or this object stays reachable from the event.
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(
                OnEmployeeUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdated);
            base.Dispose();
        }

        /// <summary>
        /// The permissions argument is not used here; the editing right is worked out again from
        /// the group's home location when the list loads.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // A new group has no members yet, so the list is loaded for id -1.
            RefreshDisplay(-1);
        }

        /// <summary>
        /// Clearing IsChanged before the reload means any pending edits are dropped along with the
        /// old list.
        /// </summary>
        private void RefreshDisplay(int groupId)
        {
            mSelectedId = groupId;
            IsChanged = false;
            UpdateCollectionView(groupId);
        }

        /// <summary>
        /// Null means "nothing changed", while an empty list means every box is unchecked. For
        /// example, rows with ids 3 (checked), 7 (unchecked) and 9 (checked) give [3, 9]. The
        /// source is read on the UI thread because the CollectionViewSource belongs to that thread.
        /// </summary>
        public List<int> GetUpdateData()
        {
            if (!IsChanged)
                return null;

            var members = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mProfilePickerCollection.Source as List<ToolControlDatabase.DisplayClasses.ObjectIsMemberDisplay>);
            return members.Where(obj => obj.IsMember) // only take profiles that are checked
                          .Select(obj => obj.ObjectId).ToList(); // return ids
        }

        private void UpdateCollectionView(int groupId)
        {
            List<ToolControlDatabase.DisplayClasses.ObjectIsMemberDisplay> items;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var groupGetter = new WcfGroupGetter(conn);
                var group = groupGetter.GetByPrimaryKey(groupId);
                // When no group is found, -1 stands in as the home location id for the permission
                // check.
                var homeLocationId = group?.HomeLocationId ?? -1;

                var assistant = new LocationTreeDb(conn);
                // The check result is passed to the loader below and decides whether the rows can
                // be edited.
                var canChange = assistant.PermissionCheck(mInfo.CurrentEmployee.Id, homeLocationId, Permissions.Update | Permissions.Create);

                var updater = new EmployeesGroupsDb(conn);
                // The callback handed in here is the only route by which row edits reach IsChanged
                // and Changed.
                items = updater.GetEmployeeMembersWithDisplayForGroup(groupId, mInfo.CurrentEmployee.Id, canChange, OnSelectionChangedCallback);
            }

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // maintain state                               
                var sort = ProfilePickerView?.SortDescriptions.FirstOrDefault();
                mProfilePickerCollection = new System.Windows.Data.CollectionViewSource() { Source = items };
                ProfilePickerView = mProfilePickerCollection.View;
                // The filter is attached before the property change is raised, so the bound
                // control never sees the view unfiltered.
                ProfilePickerView.Filter = ListViewFilter;
                OnPropertyChanged(nameof(ProfilePickerView));
                // reset state
                if (sort != null)
                {
                    ProfilePickerView.SortDescriptions.Add(sort.Value);
                }
                else
                {
                    // On first load, rows are sorted by ObjectName ascending; on later loads only
                    // the first earlier sort description is carried over.
                    ProfilePickerView.SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(ToolControlDatabase.DisplayClasses.ObjectIsMemberDisplay.ObjectName), System.ComponentModel.ListSortDirection.Ascending));
                }
            });
        }

        /// <summary>
        /// Base-class hook for a filter change; it does nothing until the first load has created
        /// the view, and otherwise refreshes the view on the UI thread.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            if (ProfilePickerView == null)
                return;
            ThreadHelper.RefreshOnUIThread(ProfilePickerView);
        }


        /// <summary>
        /// Rows that are not ObjectIsMemberDisplay, or whose IsVisible is false, stay hidden
        /// whatever the search text; all other rows go to the base FilterPredicate.
        /// </summary>
        private bool ListViewFilter(object item)
        {
            // first see if loaded
            if (item is not ToolControlDatabase.DisplayClasses.ObjectIsMemberDisplay asList || !asList.IsVisible)
                return false;

            // if so, search based on user input
            return FilterPredicate(item);
        }

        /// <summary>
        /// Only the first edit after a load raises Changed; later edits only find IsChanged already
        /// set.
        /// </summary>
        private void OnSelectionChangedCallback()
        {
            if (IsChanged) return;
            IsChanged = true;
            Changed?.Invoke();
        }

        /// <summary>
        /// The updated id is ignored: any employee update reloads the whole list for the selected
        /// group unless edits are pending.
        /// </summary>
        private void OnEmployeeUpdated(int updatedId)
        {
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
