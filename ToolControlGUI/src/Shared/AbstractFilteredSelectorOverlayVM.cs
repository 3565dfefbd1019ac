/*
 * Lets the user pick one screen object through a filter and reports the choice through a callback.
 * The constructor asks the subclass for its filter and passes OnChanged, so any selection change
 * finishes the overlay at once. The cancel command sets mCancelled and finishes instead.
 * OnFinished then gives the callback null when cancelled or the first selected item otherwise, and
 * only after that runs the base finish.
 */
using System;
using System.Linq;
using System.Windows.Input;

using Common;

using ToolControlGUI.Shared.SelectorLists;

using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared
{
    public abstract class AbstractFilteredSelectorOverlayVM : AbstractOverlayVM
    {
        private readonly Action<IScreenObject> mCallback;
        private bool mCancelled;

        public abstract string Title { get; }

        protected abstract ConditionLocations ConditionLocation_CancelCommand { get; }

        protected abstract AbstractComboBoxFilterVM GetMakeFilter(Action changedCallback);
        public AbstractComboBoxFilterVM Filter { get; }

        public AbstractFilteredSelectorOverlayVM(IDisplayManagerInfo info, Action<IScreenObject> callback)
            : base(info)
        {
            mCallback = callback;
            // This runs inside the base constructor, so the derived override runs before the
            // derived constructor body and must not rely on fields that body sets; the same holds
            // for ConditionLocation_CancelCommand read below.
            this.Filter = GetMakeFilter(this.OnChanged);

            this.CancelCommand = new AdvancedCommand(this.Info.ErrorHandlerFactory, this.ConditionLocation_CancelCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.CancelCommandExecute(),
            };
        }

        private void OnChanged()
        {
            Log.Write($"User Selected {this.Filter.SelectedItems.FirstOrDefault()?.DisplayName} ({this.Filter.SelectedItems.FirstOrDefault()?.Id})");
            OnFinished();
        }

        public ICommand CancelCommand { get; }
        private void CancelCommandExecute()
        {
            mCancelled = true;
            OnFinished();
        }

        protected override void OnFinished()
        {
            if (mCancelled)
            {
                mCallback?.Invoke(null);
            }
            else
            {
                // With nothing selected FirstOrDefault yields null, so the callback cannot tell
                // this case from a cancel.
                mCallback?.Invoke(this.Filter.SelectedItems.FirstOrDefault());
            }
            base.OnFinished();
        }
    }
}
