using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Overlay that offers a list of screen objects under a title and hands the one the user picks
    /// to the callback, or null when the user cancels.
    /// </summary>
    public class ListPickerOverlayVM : AbstractOverlayVM
    {
        private readonly Action<IScreenObject> mCallback;

        public ListPickerOverlayVM(IDisplayManagerInfo info, string title, IEnumerable<IScreenObject> items, IScreenObject selectedItem, Action<IScreenObject> callback)
            : base(info)
        {
            Title = title;
            Items = items.ToList();
            SelectedItem = selectedItem;
            mCallback = callback;

            // The parameter is true to take the selected item and false to cancel.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Dashboard)
            {
                CanExecuteDelegate = x => !(bool)x || SelectedItem != null,
                ExecuteDelegate = x => Answered((bool)x),
            };
        }

        public string Title { get; }

        public List<IScreenObject> Items { get; }

        public IScreenObject SelectedItem { get; set; }

        public ICommand AnswerCommand { get; }

        private void Answered(bool accept)
        {
            OnFinished();
            mCallback?.Invoke(accept ? SelectedItem : null);
        }
    }
}
