using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// A question with one button per choice. A tap closes the dialog and then runs that choice's
    /// command; later taps are ignored unless canMultiTap is set. With an abort action the dialog
    /// also offers cancel, which closes it and runs that action.
    /// </summary>
    public class DialogMultiButtonVM : AbstractStandardDeviceOverlayVM
    {
        private readonly bool mCanMultiTap;
        private readonly Action mAbortAction;
        private bool mAnswered;

        public DialogMultiButtonVM(IDisplayManagerInfo info, string question, IEnumerable<ScreenObjectSelectorDisplay> choices, bool canMultiTap = false, Action abortAction = null)
            : base(question, info)
        {
            this.Choices = choices.ToList();
            mCanMultiTap = canMultiTap;
            mAbortAction = abortAction;
            // The view passes the tapped choice as the CommandParameter.
            this.SelectCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.Select((ScreenObjectSelectorDisplay)x),
            };
        }

        public List<ScreenObjectSelectorDisplay> Choices { get; }

        public ICommand SelectCommand { get; }

        private void Select(ScreenObjectSelectorDisplay choice)
        {
            if (mAnswered && !mCanMultiTap)
            {
                return;
            }
            mAnswered = true;
            Common.Log.Write($"User input: {choice.DisplayName}");
            OnFinished();
            choice.Command?.Execute(choice);
        }

        protected override bool CancelCommandCanExecute() => mAbortAction != null;

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mAbortAction?.Invoke();
        }
    }
}
