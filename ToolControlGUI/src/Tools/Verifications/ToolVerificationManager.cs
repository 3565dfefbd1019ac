/*
 * Walks through a set of verification requests one at a time, showing an overlay for each and
 * recording the answer on the request's tool. The constructor loads any missing tools and queues
 * the requests, not-previously-declined ones first and then grouped by tool id. It then starts
 * ProcessNext on a background task. Each overlay callback calls HandleResult, which dequeues the
 * head request, and then calls ProcessNext again. This repeats until the queue is empty or a
 * cancel drains it, and the final callback reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Verifications
{
    public class ToolVerificationManager
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// A new list copied from the caller's, used to look for earlier answers and for other
        /// requests on the same tool id.
        /// </summary>
        private readonly List<VerificationRequest> mRequestList;
        private readonly Queue<VerificationRequest> mRequestQueue;
        private readonly Action<AbstractOverlayVM> mOverlayRequester;
        private readonly Action<ToolDisplay> mStatusOverlayRequester;
        private readonly Action<VerificationRequest, bool?> mVerificationResultHandler;
        private readonly Action<OverlayFinishTypes> mCallback;
        /// <summary>
        /// Holds the user's answer to the previously-declined prompt; once true, that prompt is not
        /// shown again.
        /// </summary>
        private bool mProcessPreviouslyDeclined;

        public ToolVerificationManager(IDisplayManagerInfo info, List<VerificationRequest> requests, Action<AbstractOverlayVM> overlayRequester, Action<ToolDisplay> statusOverlayRequester, Action<VerificationRequest, bool?> verificationResultHandler, Action<OverlayFinishTypes> callback, OverlayFinishTypes previousFinishType = OverlayFinishTypes.Accepted)
        {
            mInfo = info;
            mRequestList = requests.ToList();
            mOverlayRequester = overlayRequester;
            mStatusOverlayRequester = statusOverlayRequester;
            mVerificationResultHandler = verificationResultHandler;
            mCallback = callback;

            using (var dbConn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConn.Open();
                var displayGetter = new ToolDisplayGetter(dbConn, info.UserDefinedFieldCache);
                // The Queue constructor enumerates the query at once, so tool loading runs while
                // the connection is still open; OrderBy on a bool puts false before true.
                mRequestQueue = new Queue<VerificationRequest>(

                    // Here, we make sure that 'isDeclinedPreviously' == false always goes before 'isDeclinedPreviously' == true.
                    requests.Select(r =>
                    {
                        if (r.Tool == null)
                        {
                            // A missing tool is taken from another request with the same id when
                            // one is loaded, otherwise read from the database, so requests for one
                            // tool can share an instance.
                            r.LoadTool(requests.Select(r2 => r2.Tool).FirstOrDefault(t => t?.Id == r.ToolId) ?? displayGetter.GetByPrimaryKey(r.ToolId));
                        }

                        return r;
                    })
                        .OrderBy(r => r.RequestType.IsPreviouslyDeclined())
                    
                        // Then, we group by tool id.
                        .ThenBy(r => r.ToolId));
            }
#pragma warning disable CS4014
            // The task is not awaited, so the constructor returns before the first overlay is
            // requested.
            Task.Run(() => ProcessNext(previousFinishType));
#pragma warning restore CS4014
        }

        private void ProcessNext(OverlayFinishTypes lastResult = OverlayFinishTypes.Accepted)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (lastResult.IsCancelled())
                {
                    // A force cancel records every remaining request as false; any other cancel
                    // records null, meaning no answer.
                    var forceCancel = lastResult == OverlayFinishTypes.ForceCancel;

                    // HandleResult dequeues the head on each pass, so this loop empties the queue.
                    while (mRequestQueue.Count != 0)
                    {
                        var request = mRequestQueue.Peek();

                        if (request.IsIssueVerification())
                        {
                            request.Tool.AddToolIssueVerificationDeclinedEventLog(mInfo.EventInfo);
                        }
                        if (request.IsReturnVerification(mInfo.CurrentEmployee?.Id))
                        {
                            request.Tool.AddToolReturnVerificationDeclinedEventLog(mInfo.EventInfo);
                        }

                        HandleResult(request, forceCancel ? false : (bool?) null, true);
                    }

                    mCallback?.Invoke(lastResult);
                    return;
                }

                if (mRequestQueue.Count == 0)
                {
                    mCallback?.Invoke(OverlayFinishTypes.Accepted);
                    return;
                }

                var verificationRequest = mRequestQueue.Peek();
                var verId = verificationRequest.VerificationId;
                // A request without a verification id needs no prompt and is recorded as passed.
                if (verId == null)
                {
                    HandleResult(verificationRequest, true, true);
                    ProcessNext();
                    return;
                }

                // When WasPreviouslyHandled returns true, its out value is recorded as the result
                // without showing an overlay.
                if (verificationRequest.WasPreviouslyHandled(mRequestList, out var wasPreviouslyAnswered))
                {
                    HandleResult(verificationRequest, wasPreviouslyAnswered, true);
                    ProcessNext();
                    return;
                }

                // Because declined requests sort last, this asks once, before the first of them,
                // whether to go through them; a no continues with the Back result.
                if (!mProcessPreviouslyDeclined && verificationRequest.RequestType.IsPreviouslyDeclined())
                {
                    mOverlayRequester.Invoke(new DialogOverlayVM(GUIStrings.VerificationsPreviouslyDeclinedPrompt, mInfo, ans =>
                    {
                        mProcessPreviouslyDeclined = ans;
                        if (ans)
                        {
                            ProcessNext();
                        }
                        else
                        {
                            ProcessNext(OverlayFinishTypes.Back);
                        }
                    }));
                    return;
                }

                mOverlayRequester.Invoke(new VerificationOverlayVM(mInfo, verificationRequest.Tool, verId.Value, verificationRequest.IsIssueVerification(), verificationRequest.IsReturnVerification(mInfo.CurrentEmployee?.Id), result =>
                {
                    // A force cancel always records false, whatever ToTriStateResponse returns.
                    var triState = result.ToTriStateResponse();
                    if (result == OverlayFinishTypes.ForceCancel)
                    {
                        triState = false;
                    }

                    HandleResult(verificationRequest, triState, true);
                    // The overlay's result is passed on, so a cancelling result sends the next
                    // pass into the draining branch.
                    ProcessNext(result);
                }, () =>
                {
                    // A status overlay handler given to the constructor takes priority; otherwise
                    // the tool's own StatusOverlayRequest is used if it is set.
                    if (mStatusOverlayRequester != null)
                    {
                        mStatusOverlayRequester?.Invoke(verificationRequest.Tool);
                    }
                    else
                    {
                        verificationRequest.Tool.StatusOverlayRequest?.Invoke();
                    }
                }));
            }, ConditionLocations.ToolVerificationManager);
        }

        private void HandleResult(VerificationRequest request, bool? result, bool updateToolWithResult)
        {
            // Dequeue removes the head, which matches the request because every caller passes the
            // value it got from Peek.
            mRequestQueue.Dequeue();

            if (updateToolWithResult)
            {
                request.UpdateToolWithResult(result, mInfo.CurrentEmployee);

                if (result != null)
                {
                    // A definite answer is copied to other tool instances with the same tool id,
                    // skipping the instance just updated by reference.
                    foreach (var r in mRequestList.Where(r => r.Tool != request.Tool && r.ToolId == request.ToolId).Select(r => r.Tool))
                    {
                        r.UpdateVerificationAfterResponse(result, mInfo.CurrentEmployee, request.VerificationId);
                    }
                }
            }

            // The handler hears about every result, including the null ones from a plain cancel.
            mVerificationResultHandler?.Invoke(request, result);
        }
    }
}
