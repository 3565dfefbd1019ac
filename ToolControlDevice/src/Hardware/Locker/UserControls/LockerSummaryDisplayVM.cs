using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// What the scan after the door closed found, for the employee to confirm: the tools taken and
    /// returned in this session and the tools still out, one list at a time. Accept, Rescan or
    /// Reopen answer the locker; no answer within the timeout answers Timeout.
    /// </summary>
    public class LockerSummaryDisplayVM : AbstractStandardDeviceOverlayVM
    {
        private const int RESPONSE_TIMEOUT_SECS = 30;

        private readonly Action<LockerSummaryScreenResponses> mCallback;
        private LockerSummaryScreenResponses mResponse = LockerSummaryScreenResponses.Timeout;
        private LockerSummaryScreenFilterSelect mFilterSelect = LockerSummaryScreenFilterSelect.CurrentSessionIssued;

        public List<string> IssuedTools { get; }
        public List<string> ReturnedTools { get; }
        public List<string> RemainingIssuedTools { get; }

        public ICommand RescanCommand { get; }
        public ICommand ReopenCommand { get; }
        public ICommand FilterSelectCommand { get; }

        public LockerSummaryDisplayVM(IDeviceInfo info, List<WcfToolChangeUpdate> updateList, Action<LockerSummaryScreenResponses> callback)
            : base(GUIStrings.Summary, info, inactivityTimeoutSecs: RESPONSE_TIMEOUT_SECS)
        {
            mCallback = callback;

            Dictionary<int, ToolTagStateData> lockerTools;
            using (var dbConn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConn.Open();
                lockerTools = new ToolsDb(dbConn, false).GetToolTagStateData().ToDictionary(t => t.ID);
            }

            var issuedIds = updateList.Where(u => u.IssuedToolChange?.QuantityToIssue > 0).Select(u => u.Id).ToList();
            var returnedIds = updateList.Where(u => u.IssuedToolChange?.QuantityToReturn > 0).Select(u => u.Id).ToList();
            IssuedTools = issuedIds.Select(id => Describe(lockerTools, id)).ToList();
            ReturnedTools = returnedIds.Select(id => Describe(lockerTools, id)).ToList();
            RemainingIssuedTools = lockerTools.Values.Where(t => t.Issued && !returnedIds.Contains(t.ID)).Select(t => t.ID)
                .Concat(issuedIds).Select(id => Describe(lockerTools, id)).ToList();

            RescanCommand = new SimpleCommand { ExecuteDelegate = x => Respond(LockerSummaryScreenResponses.Rescan) };
            ReopenCommand = new SimpleCommand { ExecuteDelegate = x => Respond(LockerSummaryScreenResponses.Reopen) };
            FilterSelectCommand = new SimpleCommand { ExecuteDelegate = x => FilterSelect = (LockerSummaryScreenFilterSelect)x };
        }

        private static string Describe(Dictionary<int, ToolTagStateData> lockerTools, int toolId)
        {
            return lockerTools.TryGetValue(toolId, out ToolTagStateData tool) ? $"{tool.PartNumber} {tool.Description}" : toolId.ToString();
        }

        public LockerSummaryScreenFilterSelect FilterSelect
        {
            get => mFilterSelect;
            set
            {
                mFilterSelect = value;
                OnPropertyChanged(nameof(FilterSelect));
                OnPropertyChanged(nameof(DisplayedTools));
            }
        }

        public List<string> DisplayedTools
        {
            get
            {
                switch (FilterSelect)
                {
                    case LockerSummaryScreenFilterSelect.CurrentSessionReturned:
                        return ReturnedTools;
                    case LockerSummaryScreenFilterSelect.RemainingIssuedTools:
                        return RemainingIssuedTools;
                    default:
                        return IssuedTools;
                }
            }
        }

        /// <summary>
        /// The employee touched the screen: the timeout starts again.
        /// </summary>
        public void ResetTimer()
        {
            ResetInactivityTimerCommand.Execute(null);
        }

        protected override bool FinishCommandCanExecute() => true;

        protected override void FinishCommandExecute()
        {
            Respond(LockerSummaryScreenResponses.Accept);
        }

        protected override void OnInactivityTimerExpired()
        {
            Respond(LockerSummaryScreenResponses.Timeout);
        }

        private void Respond(LockerSummaryScreenResponses response)
        {
            mResponse = response;
            OnFinished();
        }

        protected override void OnFinishedCallbackInvoke(Action<OverlayFinishTypes> onFinishedCallback)
        {
            mCallback?.Invoke(mResponse);
        }
    }
}
