/*
 * Base main editor for objects whose only shared field is a name. It registers a
 * BaseObjectInfoEditor as a child editor and fills it with the stored text that a subclass returns
 * for the selected id. New items always go to the root location.
 */
using System;
using ToolControlOperations.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    public abstract class BaseObjectMainEditor : AbstractMainEditorVM
    {
        private readonly Permissions mEditPermission;

        protected BaseObjectMainEditor(IDisplayManagerInfo info, Permissions editPermission) : base(info)
        {
            mEditPermission = editPermission;
            InfoEditor = new BaseObjectInfoEditor(info, editPermission);
            AddChildEditor(InfoEditor);
        }

        public BaseObjectInfoEditor InfoEditor { get; }

        public override void SelectedObjectChanged(IScreenObject newSelection)
        {
            if (newSelection != null)
            {
                InfoEditor.ItemUpdated(GetCustomText(newSelection.Id));
            }
            else
            {
                InfoEditor.ItemUpdated(null);
            }
            base.SelectedObjectChanged(newSelection);
        }

        public override void ClearChanges()
        {
            // Reloading the stored text for the current id discards the edits made in the info
            // editor.
            InfoEditor.ItemUpdated(GetCustomText(mSelectedId));
            base.ClearChanges();
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // With no permissions loaded, adding and removing items is refused.
            return mPermissions != null && mPermissions[(int)mEditPermission];
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return EventLog.ROOT_LOCATION_ID;
        }

        protected abstract WcfCustomText GetCustomText(int id);

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // The new item is placed at the root location, and the result callback is invoked at
            // once with true.
            CreateNewItem(EventLog.ROOT_LOCATION_ID);
            OnCreateNewResult(true);
        }
    }
}
