/*
 * Collects one text value from the user in a bottom-control overlay. The constructor builds the
 * return, finish and cancel commands and then launches the overlay with itself as content, so
 * creating the object shows the overlay at once. Return passes the command parameter, finish
 * passes EnteredText and cancel passes null. Each one then raises Finished with null event args.
 */
using System;
using System.Windows.Input;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared
{
    public class TextGetterVM : IBottomControlOverlayContent
    {
        private readonly Action<string> mCallback;

        /// <summary>
        /// The title is fixed and does not come from label.
        /// </summary>
        public string Title { get; } = $"# {GUIStrings.Instances}";

        public TextGetterVM(
            IDisplayManagerInfo info,
            Action<string> callback,
            string label = null,
            string initialValue = null)
        {
            mCallback = callback;
            Label = label;
            EnteredText = initialValue ?? string.Empty;

            ReturnPressCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReturnPress)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ReturnPressCommandExecute((string)x),
            };
            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.TextGetterFinishClick)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => FinishCommandExecute(),
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.TextGetterCancelClick)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelCommandExecute(),
            };
            // Launch comes last, so every command and property is already set when the overlay
            // receives this object.
            new BottomControlOverlayVM(info, this).Launch();
        }

        public string Label { get; }

        public string EnteredText { get; set; }

        public ICommand ReturnPressCommand { get; }
        private void ReturnPressCommandExecute(string theText)
        {
            // This uses the text passed with the key press, not EnteredText.
            mCallback?.Invoke(theText);
            Finished?.Invoke(this, null);
        }

        public ICommand FinishCommand { get; }
        private void FinishCommandExecute()
        {
            mCallback?.Invoke(this.EnteredText);
            Finished?.Invoke(this, null);
        }

        public ICommand CancelCommand { get; }
        private void CancelCommandExecute()
        {
            mCallback?.Invoke(null);
            Finished?.Invoke(this, null);
        }

        public event EventHandler Finished;
    }
}
