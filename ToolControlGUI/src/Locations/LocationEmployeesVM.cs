/*
 * Shows the profile each employee has at a location and collects the user's profile choices for
 * saving. RefreshDisplay loads picker rows for the location, then rebuilds the filtered, sorted
 * collection view on the UI thread. Each row calls OnSelectionChangedCallback when its selection
 * changes, which flags the editor once and raises Changed. GetUpdateData turns the rows into
 * profile relations. Employee update events arriving on a background thread either reload the list
 * or, when there are unsaved edits, raise ConflictingUpdate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Windows.Data;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Locations
{
    public class LocationEmployeesVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, ILocationChildEditor
    {
        #region Element Events
            public event Action Changed;
            public event Action ConflictingUpdate;
            public bool IsChanged { get; set; }
        #endregion

        #region Display Objects members
            public string HeaderText
            {
                get
                {
                    return ToolControlSystem.LocalizedText.GUIStrings.Employee;
                }
            }
            public ICollectionView ProfilePickerView { get; private set; }
        #endregion

        #region EventAggregator related
        public LocationEmployeesVM(IDisplayManagerInfo info) : base(info)
        {
            // The subscription runs on a background thread and keeps a strong reference, so
            // Dispose must unsubscribe or this object keeps receiving events.
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(OnEmployeeUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }


        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdated);
            base.Dispose();
        }

        protected override void OnFilterRefresh()
        {
            // The view was created on the UI thread, so filter changes refresh it there.
            BaseThreadHelper.RefreshOnUIThread(this.ProfilePickerView, true, null);
        }
        #endregion

        #region Display Details and Related Members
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
        private void RefreshDisplay(int locationId)
        {
            mSelectedId = locationId;
            // IsChanged is reset without raising Changed, before the rows are reloaded.
            this.IsChanged = false;
            UpdateCollectionView(locationId);
        }
        /// <summary>
        /// The query runs on the calling thread, and the connection is closed before the view is
        /// built on the UI thread. The first sort of the old view is carried over so a reload keeps
        /// the chosen order; otherwise rows are sorted by ObjectName ascending. Each new view needs
        /// FilterPredicate set again because the filter belongs to the view.
        /// </summary>
        private void UpdateCollectionView(int locationId)
        {
            List<ObjectProfilePicker> dataSource;
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                dataSource = new EmployeeLocationProfilesDb(dbConnection).GetEmployeesProfilePickerForLocation(locationId, this.mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
            }

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                SortDescription? previousSort = this.ProfilePickerView?.SortDescriptions?.FirstOrDefault();
                mProfilePickerCollection = new CollectionViewSource { Source = dataSource };
                ProfilePickerView = mProfilePickerCollection.View;
                ProfilePickerView.Filter = FilterPredicate;
                OnPropertyChanged("ProfilePickerView");

                if (previousSort != null)
                {
                    ProfilePickerView.SortDescriptions.Add(previousSort.Value);
                } else
                {
                    ProfilePickerView.SortDescriptions.Add(new SortDescription("ObjectName", ListSortDirection.Ascending));
                }
            });
        }
        private CollectionViewSource mProfilePickerCollection;
        #endregion

        #region Logic
        /// <summary>
        /// Returns null when nothing changed. The source list is read on the UI thread, and rows
        /// whose selected profile Id is -1 are left out.
        /// </summary>
        public List<WcfProfileRelation> GetUpdateData()
        {
            if (this.IsChanged == false)
            {
                return null;
            }

            return (from opp in ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
                        return this.mProfilePickerCollection.Source as List<ObjectProfilePicker>;
                    }) 
                    where opp.SelectedProfile.Id != -1
                    select new WcfProfileRelation()
                    {
                        TargetID = opp.ObjectId,
                        ProfileID = opp.SelectedProfile.Id
                    }).ToList();
        }

        private void OnSelectionChangedCallback()
        {
            if (this.IsChanged == false)
            {
                this.IsChanged = true;
                if (Changed != null)
                {
                    Changed();
                }
            }
        }
        /// <summary>
        /// Runs on the background thread from the subscription. When there are unsaved edits,
        /// ConflictingUpdate is raised instead of reloading, so those edits are not overwritten.
        /// </summary>
        private void OnEmployeeUpdated(int updatedId)
        {
            if (this.IsChanged)
            {
                if (ConflictingUpdate != null)
                {
                    ConflictingUpdate();
                }
            }
            else
            {
                RefreshDisplay(mSelectedId);
            }
        }
        private int mSelectedId = -1;
        #endregion
    }
}
