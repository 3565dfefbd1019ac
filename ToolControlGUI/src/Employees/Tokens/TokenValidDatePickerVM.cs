/*
 * Overlay view model for choosing a token's validity range. The range defaults to today through
 * one year from today, in local time. Accept passes both dates to the callback after converting
 * them to UTC, and cancel passes two nulls. In both cases OnFinished is raised after the callback
 * returns.
 */
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees.Tokens
{
    public class TokenValidDatePickerVM : AbstractOverlayVM
    {
        private readonly Action<DateTime?, DateTime?> mCallback;

        private DateTime mValidFrom;
        private DateTime mValidTo;

        public DateTime ValidFrom
        {
            get => mValidFrom;
            set
            {
                mValidFrom = value;
                OnPropertyChanged(nameof(ValidFrom));
            }
        }

        public DateTime ValidTo
        {
            get => mValidTo;
            set
            {
                mValidTo = value;
                OnPropertyChanged(nameof(ValidTo));
            }
        }

        public TokenValidDatePickerVM(IDisplayManagerInfo info, Action<DateTime?, DateTime?> callback) : base(info, 0)
        {
            mCallback = callback;

            // Date drops the time of day, so both defaults fall on local midnight, exactly one
            // year apart.
            ValidFrom = DateTime.Now.Date;
            ValidTo = DateTime.Now.Date.AddYears(1);

            AcceptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AcceptTokenDateRangeButton_E_2, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => AcceptExecute()
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelTokenDateRangeButton_E_2, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelExecute()
            };
        }

        public ICommand AcceptCommand { get; }

        private void AcceptExecute()
        {
            // ToUniversalTime shifts the local values by the machine's offset; for example, local
            // midnight at UTC+2 becomes 22:00 UTC on the previous day. The callback is invoked
            // without a null check, so the caller must supply one.
            mCallback(ValidFrom.ToUniversalTime(), ValidTo.ToUniversalTime());
            this.OnFinished();
        }

        public ICommand CancelCommand { get; }

        private void CancelExecute()
        {
            mCallback(null, null);
            this.OnFinished();
        }
    }
}
