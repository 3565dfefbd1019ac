/*
 * Builds SessionSummaryOverlayVM instances that summarize what happened in a session, one static
 * method per kind: issue and return, drop-off, pick-up, delivery, receipt and deletion of personal
 * tools. Each method counts the items it is given and sorts them into durable, non-durable and
 * personal counts through IssueBehavior.IsDurable and IsPersonalTool. It packs those counts into
 * one or more SummaryBlockInfo entries, each with a localized label and two sound files. The
 * blocks, the status and maintenance change counts, the timeout and the callbacks then go into a
 * single SessionSummaryOverlayVM constructor call. Every method only reads its inputs and returns
 * a new view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Tools.InProcess;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.Devices
{
    /// <summary>
    /// Has no fields, so the methods share no state and can be called in any order.
    /// </summary>
    public static class SessionSummaryFactory
    {
        /// <summary>
        /// Summarizes tool change updates in an Issue block and a Return block, plus a Confirm
        /// block when confirmedTools has items. The counts are of updates, not quantities, so an
        /// update with QuantityToIssue 3 adds one to a count. When continueCallback is null both
        /// extra command labels are null. Otherwise the Continue and Logout labels are set, with
        /// continueCallback on the left command and no callback on the right.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolIssueSessionSummaryVM(List<WcfToolChangeUpdate> theUpdate, IDisplayManagerInfo info, List<IToolDisplay> confirmedTools = null, int timeoutSeconds = 5, Action callback = null, Action printReceiptCallback = null, Func<bool> continueCallback = null)
        {
            // Only updates with a non-null issued tool count: durable tools are counted here and
            // non-durable tools in issuedPersonalTotal. An update with both quantities above zero
            // counts in both the issue and the return totals. For example, three durable updates
            // issuing 1, 2 and 0 give issuedTotal 2.
            int issuedTotal = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool != null && t.IssuedToolChange.IssuedTool.IssueBehavior.IsDurable() && t.IssuedToolChange.QuantityToIssue > 0);
            int issuedPersonalTotal = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool != null && t.IssuedToolChange.IssuedTool.IssueBehavior.IsDurable() == false && t.IssuedToolChange.QuantityToIssue > 0);
            int returnedTotal = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool != null && t.IssuedToolChange.IssuedTool.IssueBehavior.IsDurable() && t.IssuedToolChange.QuantityToReturn > 0);
            int returnedPersonalTotal = theUpdate.Count(t => t.IssuedToolChange?.IssuedTool != null && t.IssuedToolChange.IssuedTool.IssueBehavior.IsDurable() == false && t.IssuedToolChange.QuantityToReturn > 0);

            // Both blocks are always present, even when their counts are zero. Each block's total
            // is the durable plus non-durable count, so 2 durable and 1 non-durable issues give an
            // Issue total of 3.
            var blockInfo = new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
            {
                new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.ToolIssue, SoundFiles.Issue1, SoundFiles.IssueMore, issuedTotal + issuedPersonalTotal, issuedTotal, issuedPersonalTotal),
                new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.ToolReturn, SoundFiles.Return1, SoundFiles.ReturnMore, returnedTotal + returnedPersonalTotal, returnedTotal, returnedPersonalTotal),
            };

            // A null or empty confirmedTools leaves the Confirm block out entirely.
            if (confirmedTools?.Count > 0)
            {
                // Only entries of type ToolDisplay count in the durable and non-durable totals,
                // while the personal total reads IsPersonalTool on every entry. The block total is
                // the sum of these three counts rather than confirmedTools.Count.
                int confirmedTotalAdd = confirmedTools.Count(t => t is ToolDisplay dt && dt.MasterTool.IssueBehavior.IsDurable());
                int confirmedTotalSub = confirmedTools.Count(t => t is ToolDisplay dt && dt.MasterTool.IssueBehavior.IsDurable() == false);
                int confirmedPersonalTotal = confirmedTools.Count(t => t.IsPersonalTool);
                blockInfo.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Confirm, SoundFiles.Confirm1, SoundFiles.ConfirmMore, confirmedTotalAdd + confirmedTotalSub + confirmedPersonalTotal, confirmedTotalAdd, confirmedTotalSub, confirmedPersonalTotal));
            }

            // Status and maintenance changes are counted across every update, including those with
            // no issued tool change. They are passed to the overlay separately from the blocks.
            int changedTotal = theUpdate.SelectMany(u => u.ToolStatusChanges).Count();
            int maintenanceTotal = theUpdate.SelectMany(u => u.ToolMaintenanceChanges).Count();

            var summaryOverlay = new SessionSummaryOverlayVM( blocks: blockInfo,
                                                              info: info,
                                                              statusChangeCount: changedTotal,
                                                              maintenanceChangeCount: maintenanceTotal,
                                                              timeoutSeconds: timeoutSeconds,
                                                              callback: callback,
                                                              printReceiptCallback: printReceiptCallback,
                                                              optionalLeftCommandLabel: continueCallback != null ? GUIStrings.CONTINUE_ALL_CAPS : null,
                                                              optionalLeftCommandCallback: continueCallback,
                                                              optionalRightCommandLabel: continueCallback != null ? GUIStrings.LOGOUT_ALL_CAPS : null);
            return summaryOverlay;
        }

        /// <summary>
        /// Builds a single Dropped off block. Personal tools go only into personalTotal. Every
        /// other tool that is a DropOffToolDisplay goes into the durable or expendable count and
        /// adds its changed statuses to changedTotal. The block total is tools.Count(), so a
        /// non-personal entry of another type counts in the total but in neither split. For
        /// example, 5 tools with 2 personal, 2 durable DropOffToolDisplay and 1 other give the
        /// block 5, 2, 0, 2.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolDropOffSessionSummaryVM(List<IDropOffToolDisplay> tools, IDisplayManagerInfo info, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)
        {
            int personalTotal = tools.Count(x => x.IsPersonalTool);
            int totalDurable = 0;
            int totalExpendable = 0;
            int changedTotal = 0;
            // Personal tools are skipped here because they were already counted in personalTotal.
            foreach (var tool in tools.Where(x => x.IsPersonalTool == false))
            {
                if (tool is DropOffToolDisplay dt)
                {
                    if (dt.MasterTool.IssueBehavior.IsDurable())
                        ++totalDurable;
                    else
                        ++totalExpendable;

                    // Only statuses with IsChanged set are counted, summed over all tools. This
                    // becomes the overlay's status change count, while the maintenance count stays
                    // zero.
                    changedTotal += dt.ToolStatusesCollection.Count(x => x.IsChanged);
                }
            }

            var summaryOverlay = new SessionSummaryOverlayVM(blocks: new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                                                                        {
                                                                            new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.DroppedOff, SoundFiles.DroppedOff1, SoundFiles.DroppedOffMore, tools.Count(), totalDurable, totalExpendable, personalTotal),
                                                                        },
                                                                    info,
                                                                    statusChangeCount: changedTotal,
                                                                    maintenanceChangeCount: 0,
                                                                    timeoutSeconds: timeoutSeconds,
                                                                    callback: callback,
                                                                    optionalLeftCommandLabel: GUIStrings.CONTINUE_ALL_CAPS,
                                                                    optionalLeftCommandCallback: continueCallback,
                                                                    optionalRightCommandLabel: GUIStrings.LOGOUT_ALL_CAPS,
                                                                    printReceiptCallback: printReceiptCallback);

            return summaryOverlay;
        }

        /// <summary>
        /// Builds two blocks, one counting bags and one counting the tools in them. Both use the
        /// same pair of sound files, each with its own custom sound format. No durable or personal
        /// split is passed, and both change counts are zero. For example, bags holding 2, 0 and 5
        /// tools give a Bags count of 3 and a Tools count of 7.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolPickUpSessionSummaryVM(List<ToolDisplayBag> bags, IDisplayManagerInfo info, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)
        {

            var summaryOverlay = new SessionSummaryOverlayVM(blocks: new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                                                                        {
                                                                            new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Bags_ShortLabel, SoundFiles.PickedUp1, SoundFiles.PickedUpMore, bags.Count(), soundCustomFormat: GUIStrings.CustomPickedUpBags),
                                                                            new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Tools, SoundFiles.PickedUp1, SoundFiles.PickedUpMore, bags.Sum(bag => bag.NumberOfToolsInBag), soundCustomFormat: GUIStrings.CustomPickedUpTools)
                                                                        },
                                                                    info,
                                                                    statusChangeCount: 0,
                                                                    maintenanceChangeCount: 0,
                                                                    timeoutSeconds: timeoutSeconds,
                                                                    callback: callback,
                                                                    optionalLeftCommandLabel: GUIStrings.CONTINUE_ALL_CAPS,
                                                                    optionalLeftCommandCallback: continueCallback,
                                                                    optionalRightCommandLabel: GUIStrings.LOGOUT_ALL_CAPS,
                                                                    printReceiptCallback: printReceiptCallback);

            return summaryOverlay;
        }

        /// <summary>
        /// Counts exactly as the drop-off summary does, with the same personal, durable and
        /// expendable split and changed statuses, but uses the Delivered label and sounds.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolDeliverySessionSummaryVM(List<IDropOffToolDisplay> tools, IDisplayManagerInfo info, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)
        {
            int personalTotal = tools.Count(x => x.IsPersonalTool);
            int totalDurable = 0;
            int totalExpendable = 0;
            int changedTotal = 0;
            foreach (var tool in tools.Where(x => x.IsPersonalTool == false))
            {
                if (tool is DropOffToolDisplay dt)
                {
                    if (dt.MasterTool.IssueBehavior.IsDurable())
                        ++totalDurable;
                    else
                        ++totalExpendable;

                    changedTotal += dt.ToolStatusesCollection.Count(x => x.IsChanged);
                }
            }

            var summaryOverlay = new SessionSummaryOverlayVM(blocks: new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                                                                        {
                                                                            new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Delivered, SoundFiles.Delivered1, SoundFiles.DeliveredMore, tools.Count(), totalDurable, totalExpendable, personalTotal),
                                                                        },
                                                                    info,
                                                                    statusChangeCount: changedTotal,
                                                                    maintenanceChangeCount: 0,
                                                                    timeoutSeconds: timeoutSeconds,
                                                                    callback: callback,
                                                                    optionalLeftCommandLabel: GUIStrings.CONTINUE_ALL_CAPS,
                                                                    optionalLeftCommandCallback: continueCallback,
                                                                    optionalRightCommandLabel: GUIStrings.LOGOUT_ALL_CAPS,
                                                                    printReceiptCallback: printReceiptCallback);

            return summaryOverlay;
        }

        /// <summary>
        /// Every tool in the list counts as durable or expendable according to its master tool.
        /// Personal tools are not in the list; they arrive as personalToolCount and are added to
        /// the total. For example, 4 tools with 3 durable plus personalToolCount 2 give a block of
        /// 6, 3, 1, 2.
        /// </summary>
        public static SessionSummaryOverlayVM CreateToolReceiptSessionSumaryVM(List<WcfToolDisplay> tools, IDisplayManagerInfo info, int personalToolCount, Func<bool> continueCallback, Action printReceiptCallback = null, int timeoutSeconds = 10, Action callback = null)

        {
            int totalDurable = 0;
            int totalExpendable = 0;
            foreach (var tool in tools)
            {
                if (tool.MasterTool.IssueBehavior.IsDurable())
                    ++totalDurable;
                else
                    ++totalExpendable;
            }

            var summaryOverlay = new SessionSummaryOverlayVM(blocks: new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                                                                        {
                                                                            new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Received, SoundFiles.Received1, SoundFiles.ReceivedMore, totalDurable + totalExpendable + personalToolCount, totalDurable, totalExpendable, personalToolCount),
                                                                        },
                                                                    info,
                                                                    statusChangeCount: 0,
                                                                    maintenanceChangeCount: 0,
                                                                    timeoutSeconds: timeoutSeconds,
                                                                    callback: callback,
                                                                    optionalLeftCommandLabel: GUIStrings.CONTINUE_ALL_CAPS,
                                                                    optionalLeftCommandCallback: continueCallback,
                                                                    optionalRightCommandLabel: GUIStrings.LOGOUT_ALL_CAPS,
                                                                    printReceiptCallback: printReceiptCallback);
            return summaryOverlay;
        }

        /// <summary>
        /// Builds one Deleted block in which the durable and expendable counts stay zero and every
        /// listed tool is reported in the personal position, with tools.Count as the total. The
        /// status change count is zero. Unlike the other methods, no receipt print callback is
        /// passed, and the default timeout is 15 seconds.
        /// </summary>
        public static SessionSummaryOverlayVM CreatePersonalToolsDeletedSessionSummaryVM(List<DropOffPersonalTool> tools, IDisplayManagerInfo info, Func<bool> continueCallback, int timeoutSeconds = 15, Action callback = null)
        {
            int totalCount = tools.Count;
            int durable = 0;
            int expendable = 0;
            int notReturned = 0;
            var summaryOverlay = new SessionSummaryOverlayVM(new List<SessionSummaryOverlayVM.SummaryBlockInfo>()
                                                             {
                                                                 new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Deleted, SoundFiles.Deleted1, SoundFiles.DeletedMore, tools.Count, durable, expendable, totalCount),
                                                             },
                                                             info,
                                                             statusChangeCount: notReturned,
                                                             maintenanceChangeCount: 0,
                                                             timeoutSeconds: timeoutSeconds,
                                                             callback: callback,
                                                             optionalLeftCommandLabel: GUIStrings.CONTINUE_ALL_CAPS,
                                                             optionalLeftCommandCallback: continueCallback,
                                                             optionalRightCommandLabel: GUIStrings.LOGOUT_ALL_CAPS);

            return summaryOverlay;
        }
    }
}
