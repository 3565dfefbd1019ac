/*
 * Lets the user mark which master tools use the selected verification for issue and for return.
 * Every master tool is loaded into a filtered view, sorted by part number unless an earlier sort
 * is carried over. The toggle commands edit IssueVerify or ReturnVerify on the in-memory tool
 * objects, set IsChanged and raise Changed once. GetMasterToolsForIssue and
 * GetMasterToolsForReturn then collect the ids of tools pointing at the selected id. A master tool
 * update event, handled on a background thread, either raises ConflictingUpdate when local edits
 * are pending or reloads the list. Dispose must be called to drop that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using ToolControlGUI.Shared;
using ToolControlDatabase;
using ToolControlSystem;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;


using ToolControlDatabase.Validators;



namespace ToolControlGUI.MasterTools.Verifications
{
    //-----------------------------------------------------
    //
    //    VerificationMasterToolsAssignedVM Class
    //
    //-----------------------------------------------------

    public class VerificationMasterToolsAssignedVM : AbstractFilteredDataGridColumns, AdminClient.IObjectEditorSubUI , IDisposable
    {
        /// <summary>
        /// Set to -1 by CreateNew, so no loaded tool matches it at first.
        /// </summary>
        private int mSelectedId;
        /// <summary>
        /// Its Source list is the same set of objects the toggles edit and the id getters read
        /// back.
        /// </summary>
        private CollectionViewSource mToolCollection;
        private bool mCanEditInfo;

        /// <summary>
        /// Raised only on the first toggle after each load.
        /// </summary>
        public event System.Action Changed;
        /// <summary>
        /// Raised when another update to master tools arrives while local toggles are unsaved,
        /// instead of reloading over them.
        /// </summary>
        public event System.Action ConflictingUpdate;



        public int SelectedId
        {
            get { return mSelectedId; }
            set
            {
                mSelectedId = value;
                OnPropertyChanged("SelectedId");
            }
        }


        #region Constructor

        public VerificationMasterToolsAssignedVM(IDisplayManagerInfo info) : base(info)
        {



            ToggleIssuedSelectionCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToggleSelectionForIssueError, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ToggleSelectionCanExecute(),
                ExecuteDelegate = x => ToggleIssuedSelectionExecute(x),
            };
            ToggleReturnSelectionCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToggleSelectionForReturnError, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ToggleSelectionCanExecute(),
                ExecuteDelegate = x => ToggleReturnSelectionExecute(x),
            };

            FilterApplyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ApplyFiltersError, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => OnFilterRefresh(),
            };
            // Enabled only while some column filter is active.
            FilterRemoveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RemoveFiltersError, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ColumnFilterActive,
                ExecuteDelegate = x => ClearDataGridColumnFilters(),
            };

            // The true keeps a strong reference to this handler, so Dispose must unsubscribe or
            // this object stays subscribed.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);







            
        }


        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdated);
            base.Dispose();
        }


        

        /// <summary>
        /// Returns null when nothing was toggled. Otherwise it reads the source list on the UI
        /// thread and keeps the tools whose IssueVerify equals the selected id. For example, with
        /// selected id 7 and tools 4 (7), 5 (null) and 6 (7), the result is [4, 6].
        /// </summary>
        public int[] GetMasterToolsForIssue()
        {
            if (!IsChanged) { return null; }
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mToolCollection.Source as List<WcfMasterTool>).
                Where(mt => mt.IssueVerify == mSelectedId).
                Select(mt => mt.Id).ToArray();
        }
        public int[] GetMasterToolsForReturn()
        {
            if (!IsChanged) { return null; }
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mToolCollection.Source as List<WcfMasterTool>).
                Where(mt => mt.ReturnVerify == mSelectedId).
                Select(mt => mt.Id).ToArray();
        }






        /// <summary>
        /// Called on a background thread. RefreshDisplay reads the database on that thread and
        /// builds the view on the UI thread.
        /// </summary>
        void OnMasterToolUpdated(List<int> masterToolIdList)
        {
            if (IsChanged) { ConflictingUpdate?.Invoke(); }
            else { RefreshDisplay(mSelectedId); }
        }


        #endregion




        public bool IsChanged
        {
            get;
            set;
        }




        public ICollectionView ToolCollectionView
        {
            get;
            private set;
        }
        /// <summary>
        /// Reloads every master tool from the database on the calling thread, then builds a new
        /// view source and view on the UI thread.
        /// </summary>
        private void UpdateCollectionView()
        {
            List<WcfMasterTool> items;

            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                items = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache, null, null).GetAll();
            }

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Read before the view is replaced. It is null only when no view exists yet, which
                // is the case that sorts by PartNumber ascending.
                var sortDescription = ToolCollectionView?.SortDescriptions.FirstOrDefault();
                mToolCollection = new CollectionViewSource
                {
                    Source = items
                };

                ToolCollectionView = mToolCollection.View;
                // The base class filter predicate is reattached to every new view.
                ToolCollectionView.Filter = FilterPredicate;
                OnPropertyChanged("ToolCollectionView");

                if (sortDescription != null) { ToolCollectionView.SortDescriptions.Add(sortDescription.Value); }
                else { ToolCollectionView.SortDescriptions.Add(new SortDescription($"{nameof(WcfMasterTool.PartNumber)}", ListSortDirection.Ascending)); }
            });
        }

        


        protected override void OnFilterRefresh()
        {
            ToolCollectionView?.RefreshOnUIThread(true);
        }
        public ICommand FilterApplyCommand
        {
            get;
        }
        public ICommand FilterRemoveCommand
        {
            get;
        }


        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            RefreshDisplay(-1);
            AssignPermissionsToProperties(permissions);
        }
        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
            AssignPermissionsToProperties(permissions);
        }
        /// <summary>
        /// Null permissions mean no editing. Otherwise the MasterToolsEditDelete flag is read.
        /// </summary>
        void AssignPermissionsToProperties(bool[] permissions) { CanEditInfo = permissions != null && permissions[(int)Permissions.MasterToolsEditDelete]; }


        /// <summary>
        /// IsChanged is cleared before the reload, so any unsaved toggles are discarded.
        /// </summary>
        void RefreshDisplay(int id)
        {
            SelectedId = id;
            IsChanged = false;
            UpdateCollectionView();
        }


        #region Buttons

        public ICommand ToggleIssuedSelectionCommand
        {
            get;
        }
        public ICommand ToggleReturnSelectionCommand
        {
            get;
        }

        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set { mCanEditInfo = value; OnPropertyChanged("CanEditInfo"); }



        }
        private bool ToggleSelectionCanExecute() { return mCanEditInfo; }
        /// <summary>
        /// With selected id 7: a tool whose IssueVerify is null or 3 becomes 7. If it is already 7,
        /// the stored value is read. When the stored value is also 7, the field is cleared to null.
        /// Otherwise it goes back to the stored value, so a tool stored as 3 returns to 3.
        /// </summary>
        private void ToggleIssuedSelectionExecute(object masterTool)
        {
            if (masterTool is WcfMasterTool toggled)
            {
                if (toggled.IssueVerify.HasValue)
                {
                    if (toggled.IssueVerify.Value == mSelectedId)
                    {
                        using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            dbConnection.Open();
                            // A tool missing from the database gives a null stored value.
                            var dbValue = new WcfMasterToolGetter(dbConnection, null, null, null).GetByPrimaryKey(toggled.Id)?.IssueVerify;
                            if (toggled.IssueVerify == dbValue) { toggled.IssueVerify = null; }
                            else { toggled.IssueVerify = dbValue; }
                        }
                    }
                    else { toggled.IssueVerify = mSelectedId; }
                }
                else { toggled.IssueVerify = mSelectedId; }

                // IsChanged stays true until the next reload, so Changed fires only once per load.
                if (!IsChanged)
                {
                    IsChanged = true;
                    Changed?.Invoke();
                }
            }
        }
        /// <summary>
        /// Same toggle rules as for issue, applied to ReturnVerify.
        /// </summary>
        private void ToggleReturnSelectionExecute(object masterTool)
        {
            if (masterTool is WcfMasterTool toggled)
            {
                if (toggled.ReturnVerify.HasValue)
                {
                    if (toggled.ReturnVerify.Value == mSelectedId)
                    {
                        using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            dbConnection.Open();
                            var dbValue = new WcfMasterToolGetter(dbConnection, null, null, null).GetByPrimaryKey(toggled.Id)?.ReturnVerify;
                            if (toggled.ReturnVerify == dbValue) { toggled.ReturnVerify = null; }
                            else { toggled.ReturnVerify = dbValue; }
                        }
                    }
                    else { toggled.ReturnVerify = mSelectedId; }
                }
                else { toggled.ReturnVerify = mSelectedId; }

                if (!IsChanged)
                {
                    IsChanged = true;
                    Changed?.Invoke();
                }
            }
        }


        #endregion

    }
}
