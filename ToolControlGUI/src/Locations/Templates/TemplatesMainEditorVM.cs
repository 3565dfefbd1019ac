using System;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// Editor panel of the work location templates screen; its one child is the template editor.
    /// Templates are deleted, not deactivated, so there is nothing to restore.
    /// </summary>
    public class TemplatesMainEditorVM : AbstractMainEditorVM
    {
        public TemplatesMainEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            InfoEditor = new TemplateInfoEditorVM(info);
            AddChildEditor(InfoEditor);
        }

        public TemplateInfoEditorVM InfoEditor { get; }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            callback.Invoke(new TemplateGuiUpdater(InfoEditor.GetUpdate(false)));
        }

        public override bool CanAddRemoveSelectedItem() => mPermissions != null && mPermissions[(int)Permissions.CreateLocationGenerics];

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            if (restore)
            {
                throw new NotSupportedException("Does not support restore");
            }
            return new TemplateGuiUpdater(InfoEditor.GetUpdate(true));
        }

        /// <summary>
        /// Templates belong to no location: permissions are those at the root.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection) => EventLog.ROOT_LOCATION_ID;

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            CreateNewItem(EventLog.ROOT_LOCATION_ID);
            OnCreateNewResult(true);
        }
    }
}
