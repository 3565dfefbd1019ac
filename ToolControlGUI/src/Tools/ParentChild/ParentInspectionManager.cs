/*
 * Runs the checks for a kit's child tools when the kit parent is issued or returned. The
 * constructor loads the kit's child links, its generic locations and the inspection config. It
 * groups the children into a queue with one entry per location. It then either walks that queue or
 * first lets the user choose through KitInspectionSelectorVM. The queue is walked by
 * ProcessLocationQueue, which calls itself back through overlay callbacks. For each entry it may
 * show a location inspection, then runs child verifications and then nested kit inspections
 * through CheckChildren. When the queue is empty, or on EndAppReturn, control goes to
 * mPostInspectionCallback.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ParentChild
{
    public class ParentInspectionManager
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly ToolParentDisplay mTool;
        private readonly bool mIssuing;
        /// <summary>
        /// Not readonly because the selector callback can switch inspections off after
        /// construction.
        /// </summary>
        private bool mSkipInspections;
        private readonly Action<OverlayFinishTypes> mPostInspectionCallback;
        /// <summary>
        /// Each entry pairs a generic location with the children linked to it; a null location
        /// marks the quantity children that have no location.
        /// </summary>
        private readonly Queue<(WcfLocationGeneric, List<ToolInstanceDisplay>)> mLocationQueue;

        public ParentInspectionManager(IDisplayManagerInfo info, ToolParentDisplay tool, ObservableCollectionRange<ToolDisplay> tools, Action<OverlayFinishTypes> postInspectionCallback, WcfEmployee responsibleEmployee, OverlayFinishTypes previousFinishType, bool? issuingOverride = null, bool skipInspections = false)
        {
            mInfo = info;
            mTool = tool;
            mPostInspectionCallback = postInspectionCallback;
            // With no override, a parent whose issued quantity is 0 is not out, so it is being
            // issued; any other quantity means it is being returned.
            mIssuing = issuingOverride ?? tool.IssuedTool.IssuedTool.Quantity == 0;
            mSkipInspections = skipInspections;

            List<WcfToolsParentChild> parentChilds;
            List<WcfLocationGeneric> locationGenerics;
            bool requireInspection;
            using (var db = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                db.Open();
                parentChilds = new WcfToolsParentChildGetter(db).FilterByParentId(tool.Id);
                locationGenerics = new LocationGenericDb(db).GetListForToolsParentChildParentId(tool.Id);
                requireInspection = new WcfConfigGetter(db).GetAppliedConfigForLocationId(tool.HomeLocation.Id).RequireKitLocationInspection;
            }

            // Only tools whose ParentToolID matches this parent become children, each wrapped for
            // the responsible employee.
            var children = tools.Where(t => t.ToolInfo.ParentToolID == tool.Id).Select(x => new ToolInstanceDisplay(info, x, responsibleEmployee)).ToList();

            // Make Queue for confirming / inspecting
            mLocationQueue = new Queue<(WcfLocationGeneric, List<ToolInstanceDisplay>)>(locationGenerics.Select(lg => (lg, children.Where(c => parentChilds.Any(pc => pc.ChildId == c.Tool.Id && pc.LocationGenericsId == lg.Id)).ToList())));
            // Quantity children are those with a link whose LocationGenericsId is null.
            var qty = children.Where(c => parentChilds.Any(pc => pc.LocationGenericsId == null && pc.ChildId == c.Tool.Id)).ToList();
            // If there are no locations and no quantity children, the entry (null, empty list) is
            // still queued. The queue therefore always has at least one entry, and that entry
            // reaches the location overlay as an empty kit.
            if (mLocationQueue.Count == 0 || qty.Count != 0) // For Qty children
            {
                mLocationQueue.Enqueue((null, qty));
            }

            if (!mIssuing && !previousFinishType.IsCancelled())
            {
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ParentLocationMessage));
            }

            // The selector only appears for a non-cancelled return of a kit with two or more queue
            // entries, when inspection is not required or skipped. For example, returning a kit
            // with three locations and RequireKitLocationInspection false shows the selector.
            if (previousFinishType.IsCancelled() || mIssuing || mLocationQueue.Count <= 1 || requireInspection || mSkipInspections)
            {
                ProcessLocationQueue(previousFinishType);
            }
            else
            {
                new KitInspectionSelectorVM(mInfo, mTool, mLocationQueue, PostKitInspectionSelectorCallback, mIssuing).Launch();
            }
        }

        private void PostKitInspectionSelectorCallback(OverlayFinishTypes finishType)
        {
            // Only an exact Cancelled goes through the queue, where location inspections are then
            // skipped because the finish type counts as cancelled.
            if (finishType == OverlayFinishTypes.Cancelled)
            {
                ProcessLocationQueue(finishType);
            }
            else
            {
                // Any non-cancelled answer turns inspections off, and all queued children are
                // checked in one pass. The queue is not dequeued on this path, and the final
                // callback is called directly.
                mSkipInspections = !finishType.IsCancelled();
                CheckChildren(finishType, mLocationQueue.SelectMany(x => x.Item2).ToList(), mPostInspectionCallback);
            }
        }

        private void ProcessLocationQueue(OverlayFinishTypes previousFinishType = OverlayFinishTypes.Started)
        {
            // EndAppReturn ends the whole flow at once, leaving any remaining queue entries
            // unprocessed.
            if (previousFinishType == OverlayFinishTypes.EndAppReturn)
            {
                mPostInspectionCallback(previousFinishType);
                return;
            }

            // An empty queue ends the chain and passes on the finish type from the last step, such
            // as Confirmed from the last location overlay.
            if (mLocationQueue.Count == 0)
            {
                mPostInspectionCallback(previousFinishType);
                return;
            }

            var (locationGeneric, children) = mLocationQueue.Dequeue();

            bool skipLocationInspection = previousFinishType.IsCancelled() || mIssuing || mSkipInspections;
            if (!skipLocationInspection)
            {
                new ParentLocationInspectionOverlayVM(mInfo, mTool, children, locationGeneric, (finishType) =>
                {
                    if (finishType == OverlayFinishTypes.EndAppReturn)
                    {
                        ProcessLocationQueue(finishType);
                    }
                    else 
                    {
                        // ProcessLocationQueue is the continuation, so the next queue entry is
                        // handled only after this location's children are checked.
                        CheckChildren(finishType, children, ProcessLocationQueue);
                    }
                }).Launch();
            }
            else
            {
                CheckChildren(previousFinishType, children, ProcessLocationQueue);
            }
        }

        private void CheckForChildVerifications(OverlayFinishTypes finishType, List<ToolInstanceDisplay> children, Action<OverlayFinishTypes> callback)
        {
            List<VerificationRequest> verificationRequests;
            if (mIssuing)
            {
                // When issuing, a child needs verification if it has IssueVerify and is either
                // durable and not yet issued, or has quantity available.
                verificationRequests = children.Where(x => x.Tool.MasterTool.IssueVerify != null && ((x.Tool.MasterTool.IssueBehavior.IsDurable() && x.Tool.IssuedTool == null) || x.Tool.QuantityAvailable > 0)).Select(c => new VerificationRequest(c.Tool, VerificationType.BeingIssued)).ToList();
            }
            else
            {
                // When returning, a child needs verification if it has ReturnVerify and is either
                // durable with no IssuedTool, or a returnable consumable with quantity to return.
                verificationRequests = children.Where(x => x.Tool.MasterTool.ReturnVerify != null && ((x.Tool.MasterTool.IssueBehavior.IsDurable() && x.Tool.IssuedTool == null) || (x.Tool.MasterTool.IssueBehavior == IssueBehavior.ReturnableConsumable && x.Tool.QuantityToReturn > 0))).Select(c => new VerificationRequest(c.Tool, VerificationType.BeingReturned)).ToList();
            }

            // The next step and finishType are handed to ToolVerificationManager; this method does
            // nothing after that call.
            new ToolVerificationManager(mInfo, verificationRequests, (vm) => vm.Launch(), null, null, callback, finishType);
        }

        public static void CheckForChildInspections(OverlayFinishTypes finishType, List<ToolInstanceDisplay> children, Action<OverlayFinishTypes> callback, bool? issuing, bool skipInspections = false)
        {
            if (finishType != OverlayFinishTypes.EndAppReturn)
            {
                // Finds the first child that is itself a kit parent, not issued and not yet
                // inspected (Inspected null).
                if (children.FirstOrDefault(t => t.Tool is ToolParentDisplay {IsIssued: false, Inspected: null})?.Tool is ToolParentDisplay ptd)
                {
                    // Re-enters with the finish type from that inspection, so nested kits are
                    // handled one at a time in list order until none match or EndAppReturn
                    // arrives.
                    ptd.InspectionRequest((ft) => { CheckForChildInspections(ft, children, callback, issuing, skipInspections); }, finishType, issuing, skipInspections);
                    return;
                }
            }

            // A null callback is allowed and just ends the chain.
            callback?.Invoke(finishType);
        }

        private void CheckChildren(OverlayFinishTypes finishType, List<ToolInstanceDisplay> children, Action<OverlayFinishTypes> callback)
        {
            // Verifications run first, then nested kit inspections, then callback. mIssuing and
            // mSkipInspections are read when verification completes, not when this is called.
            CheckForChildVerifications(finishType, children, (ft) => { CheckForChildInspections(ft, children, callback, mIssuing, mSkipInspections); });
        }
    }
}
