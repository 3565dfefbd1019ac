/*
 * Runs a tool crib transaction commit as a fixed chain of steps. The steps are: return confirmed
 * in-process tools, pending verification, inspection and complete-process prompts, durable kit
 * child returns, status-clear prompts at return, the signature, and finally building and executing
 * the tool change updates. Each step receives the previous overlay's finish type. It either
 * launches an overlay whose completion callback re-enters ProcessNextTask, or passes straight on.
 * A cancelled result ends the chain with ProcessCancelled through the callback given to Start. The
 * signature string and update list are collected along the way into the final result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.InProcess;
using ToolControlGUI.Tools.Verifications;
using ToolControlGUI.Tools.ParentChild;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib {
	public class ToolCribTransactionCommitProcess {
		private readonly List<ToolDisplay> mTools;
		private readonly List<IToolDisplay> mConfirmedInProcessTools;
		private readonly IDisplayManagerInfo mInfo;
		private readonly WcfConfig mConfig;
		/// <summary>
		/// Assigned in Start; every report goes through it with ?. so a null callback silently
		/// drops the result.
		/// </summary>
		private Action<CommitProcessResults> mFinishedCallback;
		private string mSignatureString;
		private readonly int? mLocalLocationId;
		private readonly WcfEmployee mResponsibleEmployee;
		/// <summary>
		/// Steps are dequeued and never put back, so a second Start resumes with whatever steps
		/// remain rather than starting over.
		/// </summary>
		private readonly Queue<Action<OverlayFinishTypes>> mTaskQueue;
		private readonly Func<bool> mPreCommitIsValidHook;
		private readonly Action mCommitFailedHook;
		private readonly Action<(List<ToolDisplay> toolsIssued, List<ToolDisplay> toolsReturned)> mPrintReceiptCallback;
		private readonly bool mSkipSignatureStep;
		private readonly bool mSuppressSummaryScreen;
		/// <summary>
		/// Only set in FinishExecuteCommit, so results from a chain that ends earlier carry a null
		/// UpdateList.
		/// </summary>
		private List<WcfToolChangeUpdate> mUpdates;

		public ToolCribTransactionCommitProcess(List<ToolDisplay> tools, List<IToolDisplay> confirmedInProcessTools,
		                                        IDisplayManagerInfo info, int? localLocationId,
		                                        WcfEmployee responsibleEmployee, WcfConfig config,
		                                        Func<bool> preCommitIsValidHook, Action commitFailedHook,
		                                        bool skipSignatureStep = false, bool suppressSummaryScreen = false, 
		                                        Action<(List<ToolDisplay> toolsIssued, List<ToolDisplay> toolsReturned)> printReceiptCallback = null) {
			mTools = tools;
			mConfirmedInProcessTools = confirmedInProcessTools;
			mInfo = info;
			mConfig = config;
			mLocalLocationId = localLocationId;
			mResponsibleEmployee = responsibleEmployee;
			mPreCommitIsValidHook = preCommitIsValidHook;
			mCommitFailedHook = commitFailedHook;
			mPrintReceiptCallback = printReceiptCallback;
			mSkipSignatureStep = skipSignatureStep;
			mSuppressSummaryScreen = suppressSummaryScreen;
			// Queue order is run order; FinishExecuteCommit must stay last because its summary
			// callback ends the chain on an empty queue.
			var tasks = new List<Action<OverlayFinishTypes>> {
				ReturnConfirmedTools,
				CheckForUserPrompt,
				CheckForReturnedKitTools,
				CheckForPromptToClearStatusAtReturn,
				SignaturePrompt,
				FinishExecuteCommit
			};
			mTaskQueue = new Queue<Action<OverlayFinishTypes>>(tasks);
		}

		/// <summary>
		/// The starting finish type is handed to the first step; passing Cancelled ends the chain
		/// at once with ProcessCancelled.
		/// </summary>
		public void Start(Action<CommitProcessResults> callback, OverlayFinishTypes startingFinishType) {
			mFinishedCallback = callback;
			ProcessNextTask(startingFinishType);
		}

		private void ProcessNextTask(OverlayFinishTypes previousFinishType = OverlayFinishTypes.None) {
			// Only the exact Cancelled value stops here; other values that IsCancelled treats as
			// cancelled are passed through by each step and decide the final code below.
			if(previousFinishType == OverlayFinishTypes.Cancelled) {
				Log.Write("User Cancelled - aborting commit");
				mFinishedCallback?.Invoke(new CommitProcessResults {
					Result = new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.ToolCribTransactionCommitProcess)
				});
				return;
			}

			if(mTaskQueue.Count > 0) {
				Action<OverlayFinishTypes> nextTask = mTaskQueue.Dequeue();
				// Each step runs on a background task; an exception in a step is logged by
				// TaskErrorHandlerCallback, which then reports it through the finished callback.
				ThreadHelper.BackgroundTaskWithErrorCallback(
					ConditionLocations.ToolCribTransactionCommitProcess, 
					e => TaskErrorHandlerCallback(previousFinishType, e),
					() => nextTask(previousFinishType));
				return;
			}

			// Empty queue means every step ran; e.g. after the summary closes with Accepted this
			// reports Success with the signature and updates.
			mFinishedCallback?.Invoke(new CommitProcessResults {
				Result = new ConditionInfo(
					previousFinishType.IsCancelled() ? ConditionCodes.ProcessCancelled : ConditionCodes.Success,
					ConditionLocations.ToolCribTransactionCommitProcess),
				SignatureString = mSignatureString,
				UpdateList = mUpdates
			});
		}

		/// <summary>
		/// Error results carry the signature but no UpdateList, even if updates were already built.
		/// </summary>
		private void TaskErrorHandlerCallback(OverlayFinishTypes previousFinishType, ConditionInfo error) {
			Log.Write(error);
			mFinishedCallback?.Invoke(new CommitProcessResults {
				Result = error,
				SignatureString = mSignatureString
			});
		}

		private void ReturnConfirmedTools(OverlayFinishTypes previousFinishType) {
			if(previousFinishType.IsCancelled()) {
				ProcessNextTask(previousFinishType);
				return;
			}

			// ProcessNextTask is the overlay's callback, so its finish type feeds the next step.
			ReturnConfirmedToolsVM.Launch(mInfo, mInfo.EventInfo.DeviceLocationId, mConfirmedInProcessTools, mTools, ProcessNextTask);
		}

		/// <summary>
		/// Re-entrant: prompt overlays call back into this method rather than ProcessNextTask, so
		/// it loops one prompt at a time until no tool qualifies.
		/// </summary>
		private void CheckForUserPrompt(OverlayFinishTypes previousFinishType) {
			if(previousFinishType == OverlayFinishTypes.Cancelled) {
				ProcessNextTask(previousFinishType);
				return;
			}

            // A verification prompt only counts for tools that are issued or not in a kit;
            // ordering by Id fixes which tool is prompted first.
            var activeTools = mTools
                .Where(t => (t.IsVerificationPromptPending() && (t.IsIssued || !t.IsInKit)) ||
                            t.IsCompleteProcessPromptPending ||
                            (t is ToolParentDisplay parentTool && parentTool.IsInspectionPromptPending))
                .OrderBy(t => t.Id)
                .ToList();
            if (activeTools.Count == 0) { ProcessNextTask(previousFinishType); return; }
			
            // For each tool, go through and (when a tool has more than one prompt pending)
            // handle prompts depending on tool status (issued, kit, etc)
			ToolDisplay topPriorityTool =
					activeTools.FirstOrDefault(t => ((t.IsVerificationPromptPending() && (t.IsIssued || !t.IsInKit))
													|| (t is ToolParentDisplay p && p.IsInspectionPromptPending)));
			if(topPriorityTool != null) {
				if(topPriorityTool.IsVerificationPromptPending() && (topPriorityTool.IsIssued || !topPriorityTool.IsInKit)) {
					topPriorityTool.LaunchSessionEndVerification_ToolCrib(mInfo, CheckForUserPrompt, previousFinishType);
					return;
				}
				if(topPriorityTool is ToolParentDisplay parent && parent.IsInspectionPromptPending) {
					parent.InspectionRequest(CheckForUserPrompt, previousFinishType);
					return;
				}
				Log.Write(Log.Type.Error,
					$"TopPriorityTool was not null but not handled by any prompt:\n{topPriorityTool.LogInfo()}");
			}
			else {
				// Unlike the exact check above, any cancelled-like result from a verification or
				// inspection pass skips the complete-process prompts.
				if(previousFinishType.IsCancelled()) {
					ProcessNextTask(previousFinishType);
					return;
				}
				var toolsNeedingCompletes = activeTools.Where(t => t.IsCompleteProcessPromptPending).ToList();
				if(toolsNeedingCompletes.Count > 0) {
					// All tools needing completes share one overlay, which returns here to
					// re-check.
					var vm = new CompleteProcessesVM(mInfo, toolsNeedingCompletes, CheckForUserPrompt, false);
					vm.Launch();
					return;
				}
			}
			ProcessNextTask(previousFinishType);
		}

		private void CheckForReturnedKitTools(OverlayFinishTypes previousFinishType) {
			if(previousFinishType.IsCancelled()) {
				ProcessNextTask(previousFinishType);
				return;
			}

			// Durable kit children being returned: quantity above zero, a parent tool id, and a
			// master tool whose issue behavior is durable.
			var children = mTools.Where(t => t.QuantityToReturn > 0M && t.ToolInfo.ParentToolID.HasValue && t.MasterTool.IssueBehavior.IsDurable()).ToList();
			if(children.Count() > 0) {
				// A sound cue is published before the child return overlay is shown.
				mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.CH_GeneralCheckRequest));
				var vm = new ChildReturnOverlayVM(mInfo, children, ProcessNextTask);
				vm.Launch();
				return;
			}
			ProcessNextTask(previousFinishType);
		}

		private void CheckForPromptToClearStatusAtReturn(OverlayFinishTypes previousFinishType) {
			if(previousFinishType.IsCancelled()) {
				ProcessNextTask(previousFinishType);
				return;
			}

			// Only tools being returned that have an active status whose type asks for a clear
			// prompt at return.
			List<ToolDisplay> fromTools =
				mTools.Where(x => x.QuantityToReturn > 0M && x.ToolStatusesCollection.Any(ts => ts.IsActive && ts.StatusType.ReturnClearPrompt)).ToList();
			if(fromTools.Count > 0) {
				bool[] combinedPermissions;
				// Permissions are read fresh each time this step runs; the connection is disposed
				// by the using block.
				using(var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
					conn.Open();
					combinedPermissions = new ProfileDb(conn).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, mInfo.EventInfo.DeviceLocationId);
				}
				List<ClearStatusPromptDisplay> displayList =
					ClearStatusAtReturnPromptVM.BuildStatusClearPromptListFromReturnedTools(fromTools, combinedPermissions);
				// The prompt is shown only if the user may clear at least one listed status;
				// otherwise the step passes through silently.
				if(displayList.Any(p => p.HasPermissionToClear)) {
					Log.Write("Prompting user to clear flagged statuses at tool return");
					var vm = new ClearStatusAtReturnPromptVM(mInfo, displayList, ProcessNextTask, false);
					vm.Launch();
					return;
				}
				ProcessNextTask(previousFinishType);
			}
			else {
				ProcessNextTask(previousFinishType);
			}
		}

		private void SignaturePrompt(OverlayFinishTypes previousFinishType) {
			// The skip flag bypasses the signature even when the config requires one.
			if(previousFinishType.IsCancelled() || mSkipSignatureStep) {
				ProcessNextTask(previousFinishType);
				return;
			}
			// A signature is asked for only when required and at least one tool changed.
			if(mConfig.RequireEmployeeSignature && mTools.Any(t => t.IsChanged)) {
				// When the pad is not connected, the process ends here as cancelled.
				if(!TopazSignaturePadHelper.CheckConnection(mInfo, mConfig)) {
					ProcessNextTask(OverlayFinishTypes.Cancelled);
					return;
				}
				// The signature string is stored whatever the finish type, so cancelled and error
				// results can still carry it.
				var vm = new SignaturePadVM(mInfo, (finishType, sigString) => {
					mSignatureString = sigString;
					ProcessNextTask(finishType);
				});
				vm.Launch();
				return;
			}
			ProcessNextTask(previousFinishType);
		}

		private void FinishExecuteCommit(OverlayFinishTypes previousFinishType) {
			if(previousFinishType.IsCancelled()) {
				ProcessNextTask(previousFinishType);
				return;
			}
			// The commit runs inside a cancellable wait overlay; cancelling it routes to
			// CommitFailedHandler instead of the next step.
			new PleaseWaitVM(() => {
				// Comparing to false lets a null hook count as valid; a failed check reports
				// ValidationFailure directly and the chain does not continue.
				if (mPreCommitIsValidHook?.Invoke() == false) {
					mFinishedCallback?.Invoke(new CommitProcessResults {
						Result = new ConditionInfo(ConditionCodes.ValidationFailure, ConditionLocations.CommitProcessAbortedOnToolVerifyFail)
					});
					return;
				}

				// One update per changed tool; DateTime.UtcNow is read per tool inside Select, so
				// timestamps can differ slightly.
				mUpdates = mTools.Where(t => t.IsChanged).Select(t => t.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee)).ToList();
				Action printReceiptAction = null;
				if(mPrintReceiptCallback != null) {
					// The tool list is captured now, but it is split into issued and not-issued
					// only when the receipt action runs.
					var allToolsWithSomeIssueQuantity = mTools.Where(t => t.IssuedToolIsChanged).ToList();
					printReceiptAction = () => {
						mPrintReceiptCallback.Invoke((allToolsWithSomeIssueQuantity.Where(t => t.IsIssued).ToList(),
						                              allToolsWithSomeIssueQuantity.Where(t => !t.IsIssued).ToList()));
					};
				}
				// Updates are executed before the summary is shown, and the summary is built from
				// the same list.
				ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, mUpdates, mInfo.EventInfo.DeviceLocationId, mLocalLocationId);
				if(!mSuppressSummaryScreen) {
					mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SessionSummary, string.Format(
						EnumStrings.SoundFiles_SessionSummary, mResponsibleEmployee.FirstName + " " + mResponsibleEmployee.LastName)));
					// Closing the summary ends the chain as Accepted, giving a Success result.
					SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdates, mInfo, mConfirmedInProcessTools, 5,
					                                                      () => ProcessNextTask(OverlayFinishTypes.Accepted), printReceiptAction).Launch();
				}
				else {
					// With the summary suppressed, the receipt action is never offered or run.
					ProcessNextTask(OverlayFinishTypes.Accepted);
				}
			}, GUIStrings.PleaseWait, mInfo, ConditionLocations.ExecutingToolCribTransaction,
				canCancel: true, afterCancelCallback: CommitFailedHandler).Launch();
		}

		/// <summary>
		/// Virtual so a subclass can change the cancel handling; the hook runs before
		/// UndefinedError is reported.
		/// </summary>
		protected virtual void CommitFailedHandler() {
			mCommitFailedHook?.Invoke();
			mFinishedCallback?.Invoke(new CommitProcessResults {
				Result = new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.CommitProcessAbortedOnToolVerifyFail),
				SignatureString = mSignatureString
			});
		}
	}

	public static class ToolVerificationExtensions_ToolCrib {
		public static bool IsVerificationPromptPending(this ToolDisplay tool) {
			// Pending when a tool is an issue candidate not yet issue-verified, or a return
			// candidate not yet return-verified.
			return (tool.IsVerificationBeingIssuedCandidate() && !tool.VerificationInfo.HasFlag(VerificationStatusInfo.IssueVerified)) ||
					(tool.IsVerificationBeingReturnedCandidate() && !tool.VerificationInfo.HasFlag(VerificationStatusInfo.ReturnVerified));
		}

		public static IEnumerable<ToolDisplay> OnDemandVerificationCandidates_ToolCrib(
			this IEnumerable<ToolDisplay> tools, int? employeeId) {
			// On-demand candidates also include tools whose verification this employee previously
			// declined on issue or return.
			return tools.Where(t => t.IsVerificationBeingIssuedCandidate() || t.IsVerificationBeingReturnedCandidate() ||
			                        t.IsVerificationPreviouslyDeclinedIssueCandidate(employeeId) ||
			                        t.IsVerificationPreviouslyDeclinedReturnCandidate(employeeId));
		}

		public static void LaunchOnDemandVerification_ToolCrib(this IEnumerable<ToolDisplay> tools,
		                                                       IDisplayManagerInfo info, int? employeeId, Action callback,
		                                                       OverlayFinishTypes previousFinishType = 
			                                                       OverlayFinishTypes.None) {
			var requests = tools
					.OnDemandVerificationCandidates_ToolCrib(employeeId)
					.GetVerificationRequests(
						new List<VerificationType> { VerificationType.BeingIssued, VerificationType.BeingReturned,
							VerificationType.PreviouslyDeclined_Issue, VerificationType.PreviouslyDeclined_Return 
                        }, employeeId);

			// The caller's parameterless callback is adapted to ignore the manager's finish type.
			var verificationManager = new ToolVerificationManager(info, requests,
				vm => vm.Launch(), null, null, callback: _ => callback(), previousFinishType: previousFinishType);
		}

		public static void LaunchSessionEndVerification_ToolCrib(this ToolDisplay tool, IDisplayManagerInfo info, 
						Action<OverlayFinishTypes> callback, OverlayFinishTypes previousFinishType) {
			// A tool can produce zero, one or two requests, depending on which candidate checks it
			// passes.
			var requests = new List<VerificationRequest>();
			if(tool.IsVerificationBeingIssuedCandidate()) {
				requests.Add(new VerificationRequest(tool, VerificationType.BeingIssued));
			}
			if(tool.IsVerificationBeingReturnedCandidate()) {
				requests.Add(new VerificationRequest(tool, VerificationType.BeingReturned));
			}
			// The caller's callback receives the manager's finish type; CheckForUserPrompt passes
			// itself here to keep looping.
			var verificationManager = new ToolVerificationManager(info, requests,
				vm => vm.Launch(), null, null, callback: callback, previousFinishType: previousFinishType);

		}
	}

}
