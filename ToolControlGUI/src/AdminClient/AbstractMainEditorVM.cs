/*
 * Base for an admin tab's details editor, which owns a list of child sub-editors and drives them
 * together. A new selection or a new-item request looks up the employee's combined permissions for
 * the relevant location and passes the id and permissions to every child. Child Changed events set
 * IsChanged, and child ConflictingUpdate events are raised again as this class's own, which the
 * display manager subscribes to. Subclasses supply the location lookup, new-item creation and the
 * update objects for save, delete and restore.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public abstract class AbstractMainEditorVM : AbstractDataErrorInfoProvider, IDisposable
    {
        protected readonly IDisplayManagerInfo Info;

        /// <summary>
        /// Changed is raised when IsChanged goes from false to true or through FireChanged;
        /// ConflictingUpdate passes on a child's event.
        /// </summary>
        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// Permissions are loaded once here from the database with location -1, before any
        /// selection is made.
        /// </summary>
        protected AbstractMainEditorVM(IDisplayManagerInfo info, int tabIndexAtNex = 0, bool allowEdits = true)
        {
            ChildEditsEnabled = allowEdits;
            Info = info;
            mTabIndexToSelectAtNew = tabIndexAtNex;
            mPermissions = GetPermissionsForNewSelection(-1);
        }

        #region States

        #region Events

        protected void FireChanged()
        {
            Changed?.Invoke();
        }

        #endregion Events

        private bool mIsNew;
        public bool IsNew
        {
            get => mIsNew;
            set
            {
                if(mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }
        protected readonly int mTabIndexToSelectAtNew;
        private int mSelectedTabIndex = 0;
        public int SelectedTabIndex
        {
            get => mSelectedTabIndex;
            set
            {
                if (mSelectedTabIndex != value)
                {
                    mSelectedTabIndex = value;
                    OnPropertyChanged(nameof(SelectedTabIndex));
                }
            }
        }

        private bool mChildEditsEnabled = true;
        public bool ChildEditsEnabled
        {
            get => mChildEditsEnabled;
            set
            {
                mChildEditsEnabled = value;
                OnPropertyChanged(nameof(ChildEditsEnabled));
            }
        }

        private bool mIsChanged;
        public virtual bool IsChanged
        {
            get => mIsChanged;
            set
            {
                if(mIsChanged != value)
                {
                    // Changed fires before the field is stored, so a handler that reads IsChanged
                    // during the event still sees false.
                    if (value)
                        Changed?.Invoke();

                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        #endregion States

        #region Base Ui

        protected bool[] mPermissions = null;
        protected int mSelectedId = -1;
        /// <summary>
        /// The id is -1 when the selection is null or has no id. Permissions come from the
        /// selection's location, or are null with no selection. Children are then reloaded, and the
        /// changed and new flags are reset.
        /// </summary>
        public virtual void SelectedObjectChanged(IScreenObject newSelection)
        {
            mSelectedId = (newSelection as I_IdObject)?.Id ?? -1;

            if(newSelection != null)
            {
                int newSelectionHomeId = GetLocationIdForNewSelection(newSelection);
                mPermissions = GetPermissionsForNewSelection(newSelectionHomeId);
            }
            else
            {
                mPermissions = null;
            }

            TellTheKids();

            IsChanged = false;
            IsNew = false;
            ThreadHelper.RefreshCommandCanExecute();
        }

        protected abstract int GetLocationIdForNewSelection(IScreenObject newSelection);

        public abstract void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId);

        public virtual bool CanAddRemoveSelectedItem()
        {
            return false;
        }

        /// <summary>
        /// This is just the default configuration.  Some children may require deviations.
        /// </summary>
        protected void CreateNewItem(int homeLocationId, Action<int,bool[]> tellChildrenOverride = null)
        {
            bool[] permissions = GetPermissionsForNewSelection(homeLocationId);

            SelectedTabIndex = mTabIndexToSelectAtNew;
            mPermissions = null;
            mSelectedId = -1;
            if(tellChildrenOverride == null)
            {
                foreach (IObjectEditorSubUI child in ChildEditors)
                    child.CreateNew(homeLocationId, permissions);
            }
            else
                tellChildrenOverride(homeLocationId, permissions);

            IsNew = true;
            IsChanged = true;
        }

        /// <summary>
        /// Opens a separate connection for each call and uses -1 as the employee id when no
        /// employee is set.
        /// </summary>
        protected bool[] GetPermissionsForNewSelection(int homeLocationId)
        {
            using (DbConnection cn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                cn.Open();
                ProfileDb profDb = new ProfileDb(cn);
                return profDb.GetEmployeeCombinedPermissions(Info.CurrentEmployee?.Id ?? -1, homeLocationId);
            }
        }

        public abstract void GetUpdate(Action<IGuiUpdaterManager> callback);

        public abstract IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore);

        public virtual void ClearChanges()
        {
            // With mSelectedId -1, for example right after CreateNewItem, children keep their
            // contents and only the flags reset.
            if (mSelectedId != -1)
                TellTheKids(); //Only tells if data has been set

            IsNew = false;
            IsChanged = false;
        }

        private void TellTheKids()
        {
            foreach (IObjectEditorSubUI child in ChildEditors)
                child.ChangeSelection(mSelectedId, mPermissions);
        }

        /// <summary>
        /// Wires up some boiler plate stuff
        /// </summary>
        protected void AddChildEditor(IObjectEditorSubUI child)
        {
            child.Changed += OnChildChanged;
            child.ConflictingUpdate += OnChildConflictingUpdate;
            ChildEditors.Add(child);
        }

        private void OnChildConflictingUpdate()
        {
            ConflictingUpdate?.Invoke();
        }

        private void OnChildChanged()
        {
            IsChanged = true;
        }

        #endregion Base Ui

        protected List<IObjectEditorSubUI> ChildEditors = new List<IObjectEditorSubUI>();
        public virtual void Dispose()
        {
            //Unsubscribes from things
            foreach (IObjectEditorSubUI child in ChildEditors)
            {
                child.Changed -= OnChildChanged;
                child.ConflictingUpdate -= OnChildConflictingUpdate;
                child.Dispose();
            }
        }
    }
}
