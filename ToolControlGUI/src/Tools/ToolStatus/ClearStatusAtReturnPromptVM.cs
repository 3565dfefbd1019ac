/*
 * Shows the active statuses on returned tools that are flagged to prompt for clearing, and lets
 * the user pick which ones to clear. The static builder turns the tools into prompt rows, each
 * carrying a permission flag. The view model sorts the unselected rows so those the user may clear
 * come first. On accept, ordinary statuses are cleared locally, while tool process statuses are
 * completed through the drop-off device service. Tools on unselected rows and tools whose process
 * status was cleared are marked as having had their prompt answered. The overlay then finishes as
 * Confirmed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ClearStatusAtReturnPromptVM : ToolSelectVM<ClearStatusPromptDisplay>
    {
        /// <summary>
        /// When true, the caller already holds a service session, so AcceptResults skips its own
        /// LogIn and LogOut around the process-completion call.
        /// </summary>
        private readonly bool mIsLoggedIntoServiceInterface;

        public ClearStatusAtReturnPromptVM(IDisplayManagerInfo info,
                                           IEnumerable<ClearStatusPromptDisplay> tools,
                                           Action<OverlayFinishTypes> onFinishedCallback,
                                           bool isLoggedIntoServiceInterface = false)
            : base(info, GUIStrings.ClearStatusAtReturnPrompt, GUIStrings.NoChange, GUIStrings.Clear, tools, null, null, null, null, false, false, null, onFinishedCallback)
        {
            mIsLoggedIntoServiceInterface = isLoggedIntoServiceInterface;

            // The sort is added through the UI-thread helper. Sorting a bool in descending order
            // puts rows the user may clear (true) above rows they may not.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                () => NotSelectedCollectionView.SortDescriptions.Add(
                    new SortDescription(nameof(ClearStatusPromptDisplay.HasPermissionToClear),
                                        ListSortDirection.Descending)));

            //refresh HasPermissionToClear column
            BaseThreadHelper.RefreshOnUIThread(NotSelectedCollectionView);
        }

        /// <summary>
        /// Makes one row for every status that is both active and marked ReturnClearPrompt, so a
        /// tool with two such statuses yields two rows. Tool process statuses take the
        /// DropOffOverride permission. Other statuses index the permission list at
        /// ResourcesClearToolStatusBase plus the status id minus one; for example, status id 3
        /// reads base + 2. The permission list must be long enough for these indexes.
        /// </summary>
        public static List<ClearStatusPromptDisplay> BuildStatusClearPromptListFromReturnedTools(List<ToolDisplay> clearStatusPromptCandidateTools, IReadOnlyList<bool> currentEmployeePermissions)
        {
            var clearEligibleCollection = new List<ClearStatusPromptDisplay>();

            //build clear status prompt list - all tool statuses with a status type ReturnClearPrompt
            foreach (var t in clearStatusPromptCandidateTools)
            {
                foreach (var clearStatus in t.ToolStatusesCollection.Where(ts => ts.StatusType.ReturnClearPrompt && ts.IsActive))
                {
                    clearEligibleCollection.Add(new ClearStatusPromptDisplay(
                        t, clearStatus, 
                        ((ToolStatuses)clearStatus.StatusType.Id).IsToolProcessStatus() 
                            ? currentEmployeePermissions[(int) Permissions.DropOffOverride] 
                            : currentEmployeePermissions[(int)Permissions.ResourcesClearToolStatusBase + clearStatus.StatusType.Id - 1]));
                }
            }

            return clearEligibleCollection;
        }

        public override void Activate()
        {
            base.Activate();
            // Activation publishes a sound request for SoundFiles.None with the play-once option.
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, null, SoundInfo.PlayOptions.Once));
        }

        protected override void AcceptResults()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ClearStatusAtReturnPromptVM_AcceptResults, Info, () =>
            {
                var inProcessClears = new List<ClearStatusPromptDisplay>();
                var defaultStatusClears = new List<ClearStatusPromptDisplay>();

                // Selected rows are split by status kind, because process statuses need the
                // service call below while the others are cleared locally.
                foreach (var sts in SelectedCollection)
                {
                    if (((ToolStatuses)sts.StatusToPromptForClear.StatusType.Id).IsToolProcessStatus())
                    {
                        inProcessClears.Add(sts);
                    }
                    else
                    {
                        defaultStatusClears.Add(sts);
                    }
                }

                foreach (var t in defaultStatusClears)
                {
                    // Ordinary statuses are cleared only on the display objects. These rows do not
                    // set IsCompleteProcessPromptResponseReceived.
                    t.StatusToPromptForClear.Clear();
                }

                //have to do a service call for complete process change since it does a ADD/REMOVE tool status request rather than just a status clear request
                if (inProcessClears.Count > 0)
                {
                    ServiceOperationWrapper.TryServiceOp_Exception(Info, ConditionLocations.ClearStatusAtReturnPromptVM_AcceptResults, () =>
                    {
                        // Without an existing session, the completion call is wrapped in a LogIn
                        // using the current employee's badge and a LogOut afterwards.
                        if (!mIsLoggedIntoServiceInterface)
                        {
                            ((IDropOffDeviceService) Info.ServiceInterface).LogIn(0, Info.CurrentEmployee.GetBadge(), null);
                        }

                        ((IDropOffDeviceService) Info.ServiceInterface).CompleteToolProcesses(
                            inProcessClears.Select(ipc => ipc.ToolInfo.Id).ToList(),
                            null, isFromDevice: Info.GuiType.IsInDevicesTable());

                        // This mirrors the LogIn check above, so a session opened here is also
                        // closed here.
                        if (!mIsLoggedIntoServiceInterface)
                        {
                            ((IDropOffDeviceService) Info.ServiceInterface).LogOut();
                        }
                    });
                }

                //mark any tools we didn't prompt for with IsCompleteProcessPromptResponseReceived = true (they will be saved in the WCF response with all other changes saved during this overlay)
                foreach (var sts in NotSelectedCollection)
                {
                    sts.ToolInfo.IsCompleteProcessPromptResponseReceived = true;
                }
                //mark any tools we prompted for *and* cleared with IsCompleteProcessPromptResponseReceived = true (NOT saved in WCF response with all other changes saved during this overlay - these will be projected optmistically if successful)
                inProcessClears.ForEach(td =>
                {
                    td.ToolInfo.IsCompleteProcessPromptResponseReceived = true;
                    // The local clear runs after the service call was attempted, so the display
                    // shows the status as removed.
                    td.StatusToPromptForClear.Clear();
                });
            });

            // The finish type is set before OnFinished so that the finished callback sees
            // Confirmed.
            FinishType = OverlayFinishTypes.Confirmed;
            OnFinished();
        }
    }
}
