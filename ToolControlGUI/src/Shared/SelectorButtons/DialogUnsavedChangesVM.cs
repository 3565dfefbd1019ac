using System;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// Asks what to do with unsaved changes before leaving a screen: save (true), discard (false) or
    /// return to the screen (null). Cancel and a timeout return to the screen.
    /// </summary>
    public class DialogUnsavedChangesVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Cleared after the first answer so the callback runs at most once.
        /// </summary>
        private Action<bool?> mCallback;

        public DialogUnsavedChangesVM(IDisplayManagerInfo info, Action<bool?> callback, int timeoutSeconds = 0)
            : base(GUIStrings.UnsavedChangesDialog, info, HelpMenuKey.Undefined, false, timeoutSeconds)
        {
            mCallback = callback;
            // The view passes True (save), False (discard) or nothing (return) as CommandParameter.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_Background, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool?)x),
            };
        }

        #region Bindable properties

        public string SaveText => GUIStrings.Save;

        public string DiscardText => GUIStrings.UnsavedChangesDiscardOption;

        public string ReturnText => GUIStrings.UnsavedChangesReturnOption;

        public ICommand AnswerCommand { get; }

        #endregion

        protected override void CancelCommandExecute() => Answered(null);

        private void Answered(bool? answer)
        {
            Common.Log.Write($"User input: {answer?.ToString() ?? "return"}");
            if (answer == null)
            {
                FinishType = OverlayFinishTypes.Canceled;
            }
            // The overlay is finished before the callback runs, so the callback can open a new
            // overlay.
            OnFinished();
            mCallback?.Invoke(answer);
            mCallback = null;
        }
    }
}
