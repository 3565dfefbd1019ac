/*
 * Collects a name and description for saving a report and passes the user's answer to a callback.
 * AnswerCommand takes a bool parameter: true saves only when both fields are non-empty, and
 * otherwise does nothing so the overlay stays open. False cancels the save. In both accepted cases
 * the overlay finishes before the callback runs. The callback receives a SaveReportData holding
 * the two fields on save, or null on cancel.
 */
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports
{
    public class SaveReportOverlayVM : AbstractOverlayVM
    {
        private readonly Action<SaveReportData> mCallback;

        private string mReportName;
        public string ReportName
        {
            get => mReportName;
            set
            {
                // Change notification is raised only for a value that differs, which avoids
                // redundant binding updates.
                if (value != mReportName)
                {
                    mReportName = value;
                    OnPropertyChanged(nameof(ReportName));
                }
            }
        }

        private string mReportDescription;
        public string ReportDescription
        {
            get => mReportDescription;
            set
            {
                if (value != mReportDescription)
                {
                    mReportDescription = value;
                    OnPropertyChanged(nameof(ReportDescription));
                }
            }
        }

        public SaveReportOverlayVM(IDisplayManagerInfo info, Action<SaveReportData> callback) : base(info, 0, null)
        {
            mCallback = callback;

            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SaveReport_Answer, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool)x),
            };
        }

        public ICommand AnswerCommand { get; }
        
        private void Answered(bool saveReport)
        {
            if (saveReport)
            {
                // A save with an empty name or description returns early. OnFinished and the
                // callback are both skipped, so the user can fill in the fields.
                if (string.IsNullOrEmpty(ReportName) || string.IsNullOrEmpty(ReportDescription))
                    return;
            }

            OnFinished();

            mCallback?.Invoke(saveReport ?
                new SaveReportData()
                {
                    ReportName = this.ReportName,
                    ReportDescription = this.ReportDescription,
                } : 
                null);
        }

    }
}
