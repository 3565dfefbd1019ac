/*
 * Backs an overlay that edits the time range of an event stream request. The view model offers the
 * current request and an optional alternative as choices, and fills the date fields from the
 * current one. Accept takes the chosen request through Clone, applies the edited dates and passes
 * it to the callback, while Cancel passes null. Both run OnFinished before the callback.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ToolControlGUI.History
{
    /// <summary>
    /// Interaction logic for HistoryFilterEditorView.xaml
    /// </summary>
    public partial class HistoryFilterEditorView : UserControl
    {
        public HistoryFilterEditorView()
        {
            InitializeComponent();
        }
    }

    public class HistoryFilterEditorVM : ToolControlGUI.Shared.AbstractOverlayVM
    {
        public HistoryFilterEditorVM(IDisplayManagerInfo info, ToolControlSystem.Wcf.WcfDbEventStreamRequest currentValue, ToolControlSystem.Wcf.WcfDbEventStreamRequest altValue, Action<ToolControlSystem.Wcf.WcfDbEventStreamRequest> callback)
            : base(info)
        {
            mCallback = callback;
            mInitialValues = currentValue;

            StartDate = currentValue.StartTime;
            EndDate = currentValue.EndTime;

            ValueChoices = new List<ToolControlSystem.Wcf.WcfDbEventStreamRequest>() { currentValue };
            if (altValue != null)
            {
                ValueChoices.Add(altValue);
            }

            // Both commands can always execute.
            CancelCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.HistoryFilterEditor_CancelButton, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = (x => true),
                ExecuteDelegate = x => CancelExecute()
            };

            AcceptCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.HistoryFilterEditor_AcceptButton, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = (x => true),
                ExecuteDelegate = x => AcceptExecute()
            };
        }

        public List<ToolControlSystem.Wcf.WcfDbEventStreamRequest> ValueChoices { get; }

        private int mSelectedChoiceIndex;
        /// <summary>
        /// AcceptExecute indexes ValueChoices with this value directly. It must be 0 (the current
        /// value, which is the default) or 1, which exists only when altValue was given.
        /// </summary>
        public int SelectedChoiceIndex
        {
            get { return mSelectedChoiceIndex; }
            set
            {
                mSelectedChoiceIndex = value; OnPropertyChanged(nameof(SelectedChoiceIndex));
            }
        }


        private DateTime mStartDate;
        public DateTime StartDate
        {
            get { return mStartDate; }
            set { mStartDate = value; OnPropertyChanged(nameof(StartDate)); }
        }

        private DateTime mEndDate;
        public DateTime EndDate
        {
            get { return mEndDate; }
            set { mEndDate = value; OnPropertyChanged(nameof(EndDate)); }
        }

        public System.Windows.Input.ICommand AcceptCommand { get; }
        public System.Windows.Input.ICommand CancelCommand { get; }

        private void AcceptExecute()
        {
            // The dates come from the edited fields, not from the chosen request. Picking the
            // alternative keeps its other settings but takes StartDate and EndDate, which start
            // out as currentValue's times.
            var finalValue = ValueChoices[mSelectedChoiceIndex].Clone();

            finalValue.StartTime = StartDate;
            finalValue.EndTime = EndDate;

            Finish(finalValue);
        }

        private void CancelExecute() => Finish(null);

        private void Finish(ToolControlSystem.Wcf.WcfDbEventStreamRequest result)
        {
            // OnFinished runs before the callback, so it has already run even if the callback
            // throws.
            OnFinished();
            mCallback?.Invoke(result);
        }

        private readonly Action<ToolControlSystem.Wcf.WcfDbEventStreamRequest> mCallback;
        private readonly ToolControlSystem.Wcf.WcfDbEventStreamRequest mInitialValues;

    }
}
