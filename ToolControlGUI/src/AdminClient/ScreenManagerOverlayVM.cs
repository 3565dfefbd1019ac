/*
 * Overlay that shows an admin display manager, either so the user can pick a screen object or,
 * with selection off, just to browse. The public constructors choose between these two modes. The
 * private constructor navigates to an optional initial item and builds the Select and Cancel
 * commands. Both commands call OnFinished before the callback; Select passes the chosen object and
 * Cancel passes null. If the manager has unsaved changes, Cancel first asks whether to discard
 * them.
 */
using Common;
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public class ScreenManagerOverlayVM : AbstractOverlayVM
    {
        /// <summary>
        /// Null in browse mode, which is why every invocation uses the null-conditional call.
        /// </summary>
        private readonly Action<IScreenObject> mCallback;

        /// <summary>
        /// Selection mode: the callback receives the chosen object, or null on cancel.
        /// </summary>
        public ScreenManagerOverlayVM(string userPrompt, AbstractAdminDisplayManager manager, int? initialSelectedId, Action<IScreenObject> callback,
            IDisplayManagerInfo info) : this(userPrompt, manager, initialSelectedId, callback, true, info)
        {
        }
        /// <summary>
        /// Browse mode: no initial item and no callback.
        /// </summary>
        public ScreenManagerOverlayVM(string userPrompt, AbstractAdminDisplayManager manager, IDisplayManagerInfo info) : this(userPrompt, manager,
            null, null, false, info)
        {
        }

        private ScreenManagerOverlayVM(string userPrompt, AbstractAdminDisplayManager manager, int? initialSelectedId, 
            Action<IScreenObject> callback, bool enableSelection, IDisplayManagerInfo info) : base(info, null)
        {
            mCallback = callback;

            Instructions = userPrompt;
            Manager = manager;
            EnableSelection = enableSelection;

            // The manager is moved to the initial id through a generic hot link before the
            // commands are built.
            if(initialSelectedId != null)
            {
                Manager.ExecuteHotLink(new HotLinkNavigationInfo(initialSelectedId.Value, HotLinkTargetTypes.Generic, string.Empty));
            }

            // Select can run only while the manager has a selected object.
            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScreenManagerOverlay_SelectCommand,
                handlerTypeOverride: HandlerType.DisplayOverlay_Background, false)
            {
                CanExecuteDelegate = x => Manager.SelectedScreenObject != null,
                ExecuteDelegate = x =>
                {
                    SelectExecute();
                },
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScreenManagerOverlay_CancelCommand,
                handlerTypeOverride: HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    CancelExecute();
                },
            };
        }

        public string Instructions { get; }

        public bool EnableSelection { get; }

        public AbstractAdminDisplayManager Manager { get; }

        /// <summary>
        /// Reflects the manager's unsaved changes, and is false when there is no manager.
        /// </summary>
        public override bool IsChanged { get { return Manager?.IsChanged ?? false; } }

        public ICommand SelectCommand { get; }

        public ICommand CancelCommand { get; }

        private void CancelExecute()
        {
            // With unsaved changes, cancelling waits for the user's answer in
            // OnDiscardChangesDialogResult instead of closing at once.
            if (IsChanged)
            {
                Log.Write("Unsaved changes, asking user to keep or discard");
                DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, Info, OnDiscardChangesDialogResult).Launch();
            }
            else
            {
                Cancel();
            }
        }

        private void Cancel()
        {
            // OnFinished runs before the callback, so whatever it does to end the overlay is
            // complete by the time the caller receives null.
            OnFinished();
            mCallback?.Invoke(null);
        }

        private void OnDiscardChangesDialogResult(bool discardChanges)
        {
            Log.Write($"User response to discard {discardChanges}");
            // If the user keeps the changes, the overlay stays open and the callback is not
            // called.
            if (discardChanges)
            {
                Cancel();
            }
        }

        private void SelectExecute()
        {
            // CanExecute already required a selection, but the log line still guards against null.
            Log.Write($"User selected {Manager.SelectedScreenObject?.DisplayName ?? "null"} (Id: {Manager.SelectedScreenObject?.Id})");
            OnFinished();
            mCallback?.Invoke(Manager.SelectedScreenObject);
        }
    }
}
