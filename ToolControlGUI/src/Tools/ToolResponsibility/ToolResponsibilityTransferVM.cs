/*
 * Moves responsibility for a set of tools from a source location to a destination in two legs: a
 * release, then a request. If the request fails and the source is a device that is a valid tool
 * home, the tools are reverted to the source. Each leg sets mNextStep before it runs its updater.
 * The next step then runs either at once, when waitForToolUpdates is false, or from the background
 * event handler once every tool has reported. Progress goes to the caller's callback if one was
 * given, otherwise to the base progress display. A lock lets only the first success or failure run
 * an end screen.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    public partial class ToolResponsibilityTransferVM : AbstractProgressLogVM
    {
        /// <summary>
        /// Tools being moved. Its count is the target the event handler waits for, and events for
        /// ids not in it are ignored.
        /// </summary>
        private readonly List<int> mToolIds;
        private readonly int mSourceLocationId;
        private readonly int mDestinationLocationId;
        /// <summary>
        /// Distinct tool ids that have reported during the current leg. Each leg clears it, and
        /// every access locks on the list itself because events arrive on a background thread.
        /// </summary>
        private readonly List<Int32> mUpdatedToolIds = new List<Int32>();
        private int mDestinationDeviceId;
        private bool mAllowIssuedChild;

        private readonly int mTransferringEmployeeId;
        private Action<String> mProgressCallback;
        private Action<ConditionInfo> mTransferCompleteCallback;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        private WcfLocation mSourceLocation = null;

        private string mSourceLocationName = null;
        private string mDestinationLocationName = null;
        private string mTransferringLocationName = null;
        private Int32 mDestinationDeviceParentId;
        private Int32? mLocalLocationId;
        /// <summary>
        /// When false, legs don't wait for update events and continue as soon as the updater
        /// returns.
        /// </summary>
        private bool mWaitForToolUpdates = true;

        /// <summary>
        /// Continuation for the current leg: RequestTools after a release, the success screen after
        /// a request, or the revert's closing action.
        /// </summary>
        private Action mNextStep;

        /// <summary>
        /// Set once by whichever end screen runs first, and read and written only under
        /// mFinishedLock.
        /// </summary>
        private bool mFinished;
        private readonly object mFinishedLock = new object();

        public ToolResponsibilityTransferVM(IDisplayManagerInfo info, List<int> toolIds,
                                            int sourceLocationId, int destinationLocationId,
                                            Int32 transferringEmployeeId, IUserDefinedFieldCacheProvider udfCache,
                                            Action<String> progressCallback = null, Action<ConditionInfo> transferCompleteCallback = null,
                                            bool waitForToolUpdates = true) : base(GUIStrings.Tool + ": " + GUIStrings.Transfer, info)
        {
            mToolIds = toolIds;
            mSourceLocationId = sourceLocationId;
            mDestinationLocationId = destinationLocationId;
            mTransferringEmployeeId = transferringEmployeeId;
            mProgressCallback = progressCallback;
            mTransferCompleteCallback = transferCompleteCallback;
            mWaitForToolUpdates = waitForToolUpdates;
            mUdfCache = udfCache;
            UpdateProgress(GUIStrings.Start);
            // The subscription is on a background thread with a strong reference, so the handler
            // stays alive until OnFinished unsubscribes it.
            Info.EventManager.GetEvent<ToolResponsibilityUpdateEvent>()
                              .Subscribe(OnToolResponsibilityUpdateEvent, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }

        public override void Activate()
        {
            base.Activate();
            // Execute runs through an error handler that shows a background overlay and reports
            // the Activate condition location.
            Info.ErrorHandlerFactory.Get(Execute, ConditionLocations.R374_ToolResponsibilityTransferVM_Activate,
                                         HandlerType.DisplayOverlay_Background).Invoke();
        }
        
        protected override void OnFinished()
        {
            // Removes the strong subscription made in the constructor before the base finishes.
            Info.EventManager.GetEvent<ToolResponsibilityUpdateEvent>().Unsubscribe(OnToolResponsibilityUpdateEvent);
            base.OnFinished();
        }

        private void ReleaseTools()
        {
            try
            {
                UpdateProgress(GUIStrings.Releasing + ": " + mSourceLocationName + " => " + mTransferringLocationName);
                // The list is cleared and mNextStep is set before Execute, so events raised during
                // or right after the release count toward this leg and lead to RequestTools.
                mUpdatedToolIds.Clear();
                mNextStep = RequestTools;
                // The source is the device location and the destination device's parent is the
                // admin location. The updater is local only when mLocalLocationId equals the
                // source id.
                var updater = ToolResponsibilityUpdaterFactory.GetReleaseUpdater(mToolIds, mSourceLocationId, mDestinationDeviceParentId,
                                                                                 mTransferringEmployeeId, mAllowIssuedChild, mUdfCache,
                                                                                 mLocalLocationId);
                updater.Execute(Info);
                // Without waiting for events, the request leg starts as soon as the release
                // updater returns.
                if (!mWaitForToolUpdates)
                    mNextStep();
            }
            catch (ToolControlException ex)
            {
                UpdateProgress(ex.Message);
                LaunchFailureScreen(ex);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unexpected errors are logged and then wrapped as an unhandled-exception
                // condition, because the failure screen takes a ToolControlException.
                var newEx = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException,
                                                                       ConditionLocations.R374_ToolResponsibilityTransferVM_Activate), null);
                UpdateProgress(newEx.Message);
                LaunchFailureScreen(newEx);
            }
        }

        private void RequestTools()
        {
            try
            {
                UpdateProgress(GUIStrings.Requesting + ": " + mTransferringLocationName + " => " + mDestinationLocationName);
                mUpdatedToolIds.Clear();
                mNextStep = () => LaunchSuccessScreen();
                // The request targets the destination location through the destination device. It
                // is local only when mLocalLocationId equals mDestinationDeviceId.
                var updater = ToolResponsibilityUpdaterFactory.GetRequestUpdater(mToolIds, mDestinationLocationId,
                                                                                 mDestinationDeviceId, mAllowIssuedChild, mUdfCache,
                                                                                 mLocalLocationId);
                updater.Execute(Info);
                if (!mWaitForToolUpdates)
                    mNextStep();
            }
            catch (ToolControlException ex)
            {
                Common.Log.Write(ex);
                UpdateProgress(ex.Message);
                // Tools are reverted only when the source is a device that is also a valid tool
                // home. Otherwise the failure screen shows at once.
                if (mSourceLocation.LocationType.IsDevice() && mSourceLocation.LocationType.IsValidToolHome())
                    RevertTools(() => LaunchFailureScreen(ex));
                else
                    LaunchFailureScreen(ex);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Same wrapping as in the release leg, but with the request's own condition
                // location.
                var newEx = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.R585_ToolResponsibilityTransferVM_TransferRequestAction), null);
                Log.Write(newEx);
                UpdateProgress(newEx.Message);
                if (mSourceLocation.LocationType.IsDevice() && mSourceLocation.LocationType.IsValidToolHome())
                    RevertTools(() => LaunchFailureScreen(newEx));
                else
                    LaunchFailureScreen(newEx);
            }
        }

        private void RevertTools(Action postRevertAction)
        {
            try
            {
                UpdateProgress(GUIStrings.Reverting + ": " + mTransferringLocationName + " => " + mSourceLocationName);
                mUpdatedToolIds.Clear();
                // Once all tools report back, a finished-revert line is written and then the
                // failure screen passed in runs.
                mNextStep = () => { UpdateProgress(GUIStrings.Reverting + ": " + GUIStrings.Finished); postRevertAction(); };
                // The revert requests the tools back to the source, using the source id as both
                // destination and device, and forces allowIssuedChild to true.
                var updater = ToolResponsibilityUpdaterFactory.GetRequestUpdater(mToolIds, mSourceLocationId, mSourceLocationId, true, mUdfCache,
                                                                                 mLocalLocationId);
                updater.Execute(Info);
                // Without waiting, postRevertAction runs directly rather than through mNextStep,
                // so the finished-revert progress line is not written.
                if (!mWaitForToolUpdates)
                    postRevertAction();
            }
            catch (ToolControlException ex)
            {
                UpdateProgress(ex.Message);
                LaunchFailureScreen(ex);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Wrapped with the revert's own condition location.
                var newEx = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.R586_ToolResponsibilityTransferVM_RevertRequestAction), null);
                UpdateProgress(newEx.Message);
                LaunchFailureScreen(newEx);
            }
        }

        private void OnToolResponsibilityUpdateEvent(int toolId)
        {
            bool completed = false;
            lock (mUpdatedToolIds)
            {
                // Only tools in this transfer count, and each tool counts once, so repeated events
                // for a tool don't advance progress.
                if (!mUpdatedToolIds.Contains(toolId) && mToolIds.Contains(toolId))
                {
                    mUpdatedToolIds.Add(toolId);
                    RefreshProgressBar(mUpdatedToolIds.Count, mToolIds.Count);
                    // The counts are distinct tools so far over the total. For example, after two
                    // of three tools the text ends in (2)/(3).
                    mProgressCallback?.Invoke(string.Format("{0}: ({1})/({2})", GUIStrings.Tools, mUpdatedToolIds.Count, mToolIds.Count));
                    completed = mUpdatedToolIds.Count == mToolIds.Count;
                }
            }

            // Only the event that adds the last distinct tool continues, e.g. 3 of 3.
            if (completed)
                mNextStep();
        }

        private void LaunchSuccessScreen()
        {
            // The check and the set happen together under the lock, so a success and a failure
            // racing on different threads end the transfer only once.
            lock (mFinishedLock)
            {
                if (mFinished)
                    return;

                mFinished = true;
            }

            UpdateProgress(GUIStrings.Finished);
            // The callback gets a Success condition tagged with the Activate location.
            if (mTransferCompleteCallback != null)
                mTransferCompleteCallback(new ConditionInfo(ConditionCodes.Success, ConditionLocations.R374_ToolResponsibilityTransferVM_Activate));

            // Without a progress callback, a message overlay is launched and given OnFinished.
            // With a callback, the VM finishes directly.
            if (mProgressCallback == null)
                new MessageOverlayVM(GUIStrings.Finished + ": " + mSourceLocationName + " => " + mDestinationLocationName, Info, OnFinished).Launch();
            else
                OnFinished();
        }

        private void LaunchFailureScreen(ToolControlException ex)
        {
            lock (mFinishedLock)
            {
                if (mFinished)
                    return;

                mFinished = true;
            }

            // Marked as failed before the callback receives the exception's own condition.
            UpdateProgress(GUIStrings.Transfer + ": " + GUIStrings.Failed);
            if (mTransferCompleteCallback != null)
                mTransferCompleteCallback(ex.Condition);

            // Without a callback only the error overlay is launched. OnFinished is called here
            // only when a callback exists.
            if (mProgressCallback == null)
            {
                var overlay = new ErrorMessageOverlayVM(ex, Info);

                overlay.Launch();
            }
            else
                OnFinished();
        }

        /// <summary>
        /// Routing all progress text here lets a caller embed the transfer and show its text in
        /// place of this VM's display.
        /// </summary>
        protected override void UpdateProgress(string update)
        {
            if (mProgressCallback != null)
                mProgressCallback(update);
            else
                base.UpdateProgress(update);
        }

        /// <summary>
        /// With a callback the bar is not drawn, and the event handler reports counts as text
        /// instead.
        /// </summary>
        protected override void RefreshProgressBar(Int32 progressCount, Int32 totalCount, Boolean stickyProgressBar = false)
        {
            if (mProgressCallback == null)
                base.RefreshProgressBar(progressCount, totalCount, stickyProgressBar);
        }
    }
}
