/*
 * Shows the tools confirmed at this device that are currently issued from the crib and lets the
 * user return them, or finishes at once when there are none. The static Launch builds the
 * candidate list from the confirmed and crib lists, and the instance passes it to the ToolSelectVM
 * base. SelectionCallback is handed to the base and runs with the user's chosen tools, or with
 * null, which it treats as a cancel.
 */
namespace ToolControlGUI.Tools.InProcess
{
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ToolControlDatabase.DisplayClasses;
    using ToolControlGUI.Tools.Selectors;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public class ReturnConfirmedToolsVM : ToolSelectVM<ToolDisplay>
    {
        public ReturnConfirmedToolsVM(
            IDisplayManagerInfo info,
            IEnumerable<ToolDisplay> toolReturnCandidates,
            Action<OverlayFinishTypes> onFinishedCallback)
            : base(
                info,
                GUIStrings.ReturnConfirmedTools,
                GUIStrings.NotReturning,
                GUIStrings.Returned,
                toolReturnCandidates,
                null,
                null,
                SelectionCallback,
                null,
                true,
                true,
                null,
                onFinishedCallback)
        {
        }

        /// <summary>
        /// Static, so it uses no instance state. Each selected tool is returned through
        /// ReturnAll(true). A null list only writes a log entry, so nothing is returned.
        /// </summary>
        private static void SelectionCallback(List<ToolDisplay> toolsToReturn)
        {
            if (toolsToReturn != null)
            {
                Log.Write($"User select {toolsToReturn.Count} tools to return");
                foreach (var tool in toolsToReturn)
                {
                    tool.ReturnAll(true);
                }
            }
            else
            {
                Log.Write("User cancelled");
            }
        }

        public static void Launch(
            IDisplayManagerInfo info,
            int localDeviceId,
            IEnumerable<IToolDisplay> confirmedToolList,
            IEnumerable<ToolDisplay> cribToolList,
            Action<OverlayFinishTypes> callback)
        {
            // Entries that are not ToolDisplay become null and are dropped. Tools whose
            // DeviceLocationID differs from localDeviceId are also dropped. Each remaining tool is
            // swapped for the crib entry with the same Id, or null if there is none, and only crib
            // entries with IsIssued true are kept. For example, three confirmed tools, two at this
            // device, one of them issued in the crib, gives a single candidate.
            var toolReturnCandidatesList = confirmedToolList
                .Select(t => t as ToolDisplay)
                .Where(td => td?.ToolInfo.DeviceLocationID == localDeviceId)
                .Select(td => cribToolList.FirstOrDefault(t => t.Id == td.Id))
                .Where(t => t?.IsIssued == true)
                .ToList();

            // With no candidates no overlay opens, and the callback reports Successful straight
            // away.
            if (toolReturnCandidatesList.Count > 0)
            {
                new ReturnConfirmedToolsVM(info, toolReturnCandidatesList, callback).Launch();
            }
            else
            {
                callback?.Invoke(OverlayFinishTypes.Successful);
            }
        }
    }
}
