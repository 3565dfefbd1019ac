/*
 * A yes/no overlay that reports one answer through a callback. The bound AnswerCommand takes a
 * bool command parameter and routes it to Answered. When the inactivity timer expires, the overlay
 * answers false. Answered logs the answer, finishes the overlay, invokes the callback and then
 * clears it, so a later answer, such as a timeout after a click, reaches no callback.
 */
using System;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// A view model for a simple "Yes / No" question overlay
    /// </summary>
    public class DialogOverlayVM : AbstractStandardDeviceOverlayVM
    {
        #region Fields

        /// <summary>
        /// This field is not readonly because Answered clears it after the first answer.
        /// </summary>
        private Action<bool> mCallback;

        #endregion

        /// <summary>
        /// A timeout of 0 is passed through to the base class. This overlay has no help entry
        /// (HelpMenuKey.Undefined).
        /// </summary>
        public DialogOverlayVM(string question, IDisplayManagerInfo info, Action<bool> callback, string yesText, string noText, int timeoutSeconds = 0, bool speakUserInstructions = false) : base(question, info, HelpMenuKey.Undefined, false, timeoutSeconds, speakUserInstructions)
        {
            YesText = yesText;
            NoText = noText;
            mCallback = callback;
            // The command can always execute. The parameter is unboxed straight to bool, so a null
            // parameter or one of another type throws instead of answering.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayOverlay_Background, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool)x),
            };
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DialogOverlayVM(string question, IDisplayManagerInfo info, Action<bool> callback, int timeoutSeconds = 0) : this(question, info, callback, GUIStrings.Yes, GUIStrings.No, timeoutSeconds)
        {
        }

        #region Bindable properties

        public string YesText { get; }

        public string NoText { get; }

        public ICommand AnswerCommand { get; }

        #endregion

        /// <summary>
        /// A timeout counts as No.
        /// </summary>
        protected override void OnInactivityTimerExpired()
        {
            Answered(false);
        }

        private void Answered(bool answer)
        {
            Common.Log.Write($"User input: {answer}");
            OnFinished();
            mCallback?.Invoke(answer);
            // Clearing the callback makes it one-shot, but the log line and OnFinished still run
            // on any later call.
            mCallback = null;
        }
    }
}
