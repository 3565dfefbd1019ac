/*
 * Top-level editor for status types that owns one StatusTypeInfoEditorVM as its child and turns
 * that child's values into a save. Saving first shows a confirmation dialog, and only a confirmed
 * save builds a StatusTypeGuiUpdater from the child's current values and hands it to the caller's
 * callback. Creating, deleting and restoring status types are not supported and throw.
 */
using System.Data.Common;
using ToolControlDatabase;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using Common;

namespace ToolControlGUI.Tools.StatusTypes
{
    public class StatusTypeMainEditorVM : AbstractMainEditorVM
    {
        public StatusTypeMainEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            InfoEditor = new StatusTypeInfoEditorVM(info);
            AddChildEditor(InfoEditor);
        }

        public StatusTypeInfoEditorVM InfoEditor { get; }

        public override void GetUpdate(System.Action<IGuiUpdaterManager> callback)
        {
            Log.Write($"Asking user to confirm save changes");
            new DialogOverlayVM(
                GUIStrings.StatusTypeSaveChangesPrompt,
                Info,
                x => OnUserConfirmSaveChanges(callback, x)
            ).Launch();
        }

        private void OnUserConfirmSaveChanges(System.Action<IGuiUpdaterManager> callback, bool confirmed)
        {
            Log.Write($"User response {confirmed}");
            // If the user declines, the callback is never called, so the caller receives no
            // updater.
            if (confirmed)
            {
                // Building the updater runs inside the exception display handler under the
                // save-changes condition location.
                ExceptionHelper.ExceptionDisplayHandler(
                    ConditionLocations.StatusTypeMainEditor_SaveChanges,
                    Info,
                    () => callback(new StatusTypeGuiUpdater(InfoEditor.GetUpdateInfo()))
                );
            }
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // Every selection maps to the root location, whatever object is chosen.
            return EventLog.ROOT_LOCATION_ID;
        }

        public override void CreateNewItem(System.Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new System.NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new System.NotSupportedException();
        }
    }
}
