/*
 * Runs a step-by-step manual resolution for one drawer. It may first ask which other users' tools
 * are being returned. It then handles each ambiguous pocket set, either resolving it automatically
 * or showing a pocket picker. Last, it shows a verification overlay for each tool that still needs
 * a return or issue check, then invokes the callback. Each step publishes an overlay through
 * OverlayRequestEvent, and that overlay's result handler starts the next step. The work lists are
 * taken from the front, the handlers share one lock, and a drawer-close event cancels whichever
 * step is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolControlDatabase;
using ToolControlSystem.LocalizedEnums;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;

using Common;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Diagnostics;
using ToolControlSystem.Interfaces;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlGUI.OpticalToolBox;
using ToolControlSystem.Enums;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Verifications;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlSystem.Wcf;
using System.Windows.Media;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// The constructor starts the flow at once and the subscription is released in Finish, so each
    /// instance drives a single pass.
    /// </summary>
    public class ManualResolveUnconfirmedPocketsVM
    {
        /// <summary>
        /// Invoked by Finish and then cleared, so the caller is notified at most once whether the
        /// flow completes, is cancelled or fails.
        /// </summary>
        private System.Action mCallback;
        /// <summary>
        /// Holds the caller's list itself, so removing sets from the front here also empties the
        /// list the caller passed in.
        /// </summary>
        private List<ToolDetectionMonitor.ToolConfirmSet> mSetsNeedingManualConfirm;
        /// <summary>
        /// Also the caller's list: forced-validate tools are appended to it, and each tool is
        /// removed from the front once its verification is done.
        /// </summary>
        private List<ToolDetectData> mVerifies;

        public ManualResolveUnconfirmedPocketsVM(int drawerNumber, List<ToolDetectionMonitor.ToolConfirmSet> setsNeedingManualConfirm, List<ToolDetectData> toolsNeedingReturnVerify, IDeviceInfo deviceInfo, IDrawerStateChangeEventProvider drawerChangeEventProvider, Action callback, List<ToolDetectData> drawerCacheForceValidate = null, bool validateCacheForAllUsers = false) 
        {
            mSetsNeedingManualConfirm = setsNeedingManualConfirm;
            mCallback = callback;
            mInfo = deviceInfo;
            mDrawerNumber = drawerNumber;
            mDrawerChangeEventProvider = drawerChangeEventProvider;
            mVerifies = toolsNeedingReturnVerify;
            mForcedValidateCache = drawerCacheForceValidate;
            mForceValidateIncludesAllUsers = validateCacheForAllUsers;

            bool hasAnyUnique = setsNeedingManualConfirm.Any(s => s.HasUnique);
            bool hasOtherUserSets = setsNeedingManualConfirm.Any(s => s.HasOtherUsers);
            // Throws only when there is nothing to do. An empty but non-null forced cache still
            // lets the flow run, and it can then reach Finish before the constructor returns.
            if(!hasAnyUnique && !hasOtherUserSets && mVerifies.Count == 0 && drawerCacheForceValidate == null)
            {
                throw new Exception("No unique, verify, other user sets, or forceValidateCache provided, manual confirm not necessary");
            }

            // Subscribed before any overlay is shown, so closing the drawer during any step
            // cancels the process.
            if(mDrawerChangeEventProvider != null)
            {
                mDrawerChangeEventProvider.DrawerStateChangedEvent += OnDrawerStateChangedEvent;
            }

            // Without other-user sets no user choice is needed, so mSelectedUserIds stays null and
            // every set goes to the manual picker.
            if(!hasOtherUserSets)
            {
                AdvanceToNextSet();
                return;
            }

            // Collects the distinct employees across all return candidates by Id and keeps the
            // first of each. For example, candidates issued to employees 7, 9 and 7 give [7, 9].
            List<WcfEmployee> otherUsers = setsNeedingManualConfirm.SelectMany(
                            s => s.ReturnCandidates.Select(ts => ts.ToolData.IssuedTool.Employee))
                        .GroupBy(e => e.Id)
                        .Select(g => g.First()).ToList();

            // The picker's answer arrives in OnUserOptionSelected, which continues with the sets.
            mUserPicker = new PickUsersToResolvePocketsVM(otherUsers, mSetsNeedingManualConfirm, mInfo, OnUserOptionSelected);
            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(mUserPicker);
        }

        /// <summary>
        /// Only a close is acted on, and mIsCancelled makes sure that happens once. The active step
        /// is chosen in this order: user picker, then set picker, then verification overlay, and
        /// Finish runs directly when none is set. mVerifyOverlay is never reset, so once
        /// verification has begun, a close goes through that overlay's cancel command. The lock is
        /// reentrant on one thread, so a result handler reached from the cancel command on the same
        /// thread can take it again.
        /// </summary>
        private void OnDrawerStateChangedEvent(DrawerStateChangeData data)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                lock(mLockObject)
                {
                    if(!mIsCancelled)
                    {
                        if(!data.IsOpen)
                        {
                            mIsCancelled = true;
                            Common.Log.Write(Common.Log.Type.Warning, "Drawer closed during manual confirm, cancelling dialog");

                            if(mUserPicker != null)
                            {
                                mUserPicker.CancelCommand.Execute(null);
                            }
                            else if(mManualSetPicker != null)
                            {
                                mManualSetPicker.CancelCommand.Execute(null);
                            }
                            else if(mVerifyOverlay != null)
                            {
                                mVerifyOverlay.CancelCommand.Execute(null);
                            }
                            else
                            {
                                Finish();
                            }
                        }
                    }
                }
            }, ConditionLocations.ManualResolveUnconfirmedPocketsDrawerStateChanged).Invoke();
        }

        /// <summary>
        /// Clears both the callback and the provider, so a second call does nothing.
        /// </summary>
        private void Finish()
        {
            if(mDrawerChangeEventProvider != null)
            {
                mDrawerChangeEventProvider.DrawerStateChangedEvent -= OnDrawerStateChangedEvent;
            }

            mCallback?.Invoke();
            mCallback = null;
            mDrawerChangeEventProvider = null;
        }

        /// <summary>
        /// The catch calls Finish before rethrowing, so the caller's callback still runs when a
        /// later step fails. The rethrown exception goes to the error-handler wrapper.
        /// </summary>
        private void OnManualSelectionResult(bool goodResult)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                try
                {
                    lock(mLockObject)
                    {
                        // Cleared first so a later drawer close does not cancel a picker that has
                        // already answered.
                        mManualSetPicker = null;

                        if(!goodResult) //cancelled
                        {
                            Common.Log.Write("Process cancelled");
                            Finish();
                        }
                        else
                        {
                            AdvanceToNextSet();
                        }
                    }
                }
                catch(Exception)
                {
                    Finish();
                    throw;
                }
            }, ConditionLocations.ManualResolveUnconfirmedPocketsManualSelectionResult).Invoke();
        }

        /// <summary>
        /// Sets are handled in list order. An auto-resolved set calls back into this method at
        /// once, so a run of auto-resolved sets is handled within one call chain.
        /// </summary>
        private void AdvanceToNextSet()
        {
            if(mSetsNeedingManualConfirm.Count == 0)
            {
                AggregateForcedVerifyChecksIntoListAndStartVerify();
                return;
            }

            var current = mSetsNeedingManualConfirm[0];
            mSetsNeedingManualConfirm.RemoveAt(0);

            HandleCurrentSet(current);
        }

        /// <summary>
        /// Set only by the user picker, and it stays null when no other-user sets exist.
        /// </summary>
        private System.Collections.Generic.List<int> mSelectedUserIds = null;

        private void HandleCurrentSet(ToolDetectionMonitor.ToolConfirmSet currentSet)
        {
            // Auto-resolution is only tried for sets with no unique entry and only after users
            // were chosen.
            if(mSelectedUserIds != null && !currentSet.HasUnique)
            {
                int potential = currentSet.PotentialReturnCountForEmployeeList(mSelectedUserIds);
                // Example: a set with 2 pockets to confirm is resolved automatically if the chosen
                // users account for exactly 2 possible returns. It is also resolved if a single
                // chosen user accounts for 3. With two chosen users and 3 possible returns, the
                // manual picker is shown.
                if(potential == currentSet.PocketsNeedingConfirm.Count || 
                    (mSelectedUserIds.Count == 1 && potential > currentSet.PocketsNeedingConfirm.Count)) 
                {
                    Common.Log.Write($"Auto-resolved set for {currentSet.PocketsNeedingConfirm.Count} tools " +
                                     $"{currentSet.PocketsNeedingConfirm[0].ToolData?.DisplayName}");

                    // These pockets already hold a tool issued to a chosen user, so they are
                    // confirmed in place.
                    var autoResolved = currentSet.PocketsNeedingConfirm.Where(
                               pnc => mSelectedUserIds.Any(sui => pnc.ToolData.IsIssuedForEmployee(sui))).ToList();
                    // Return candidates issued to chosen users; they supply tools for the pockets
                    // that remain.
                    var autoResolvePockets = currentSet.ReturnCandidates.Where(
                               pnc => mSelectedUserIds.Any(sui => pnc.ToolData.IsIssuedForEmployee(sui))).ToList();

                    // Loops over the ToList copy, so removing items from PocketsNeedingConfirm
                    // does not disturb the iteration.
                    foreach(var resolved in autoResolved)
                    {
                        resolved.Issued = false;
                        resolved.Confirmed = true;
                        resolved.ManuallyConfirmed = true;

                        currentSet.PocketsNeedingConfirm.Remove(resolved);
                        // Taking a resolved pocket out of the candidates keeps it from being
                        // swapped into another pocket later.
                        autoResolvePockets.Remove(resolved);
                    }

                    // Each remaining pocket swaps with the next candidate in order, and that
                    // candidate is then used up.
                    foreach(var pnc in currentSet.PocketsNeedingConfirm)
                    {
                        var target = autoResolvePockets.First();
                        pnc.SwapPockets(target);
                        pnc.Issued = false;
                        pnc.Confirmed = true;
                        pnc.ManuallyConfirmed = true;

                        autoResolvePockets.RemoveAt(0);
                    }

                    // Uses the picker's success path, so the flow goes on exactly as after a
                    // manual choice.
                    OnManualSelectionResult(true);
                }
                else
                {
                    mManualSetPicker = new PickPocketFromReturnCandidatesVM(currentSet, DrawerImageSource, mInfo,
                                                                            OnManualSelectionResult);
                    mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(mManualSetPicker);
                }
            }
            else
            {
                mManualSetPicker = new PickPocketFromReturnCandidatesVM(currentSet, DrawerImageSource, mInfo,
                                                                        OnManualSelectionResult);
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(mManualSetPicker);
            }
        }

        /// <summary>
        /// Optional drawer cache whose tools with a needs-verification status are added to
        /// mVerifies before verification starts.
        /// </summary>
        private List<ToolDetectData> mForcedValidateCache;
        private bool mForceValidateIncludesAllUsers;

        /// <summary>
        /// Example: the cache holds A, flagged by employee 5; B, with no status; and C, already in
        /// mVerifies. If the current employee is 5, or the all-users flag is set, only A is added.
        /// If A was flagged by employee 8 and the flag is off, nothing is added.
        /// </summary>
        private void AggregateForcedVerifyChecksIntoListAndStartVerify()
        {
            if(mForcedValidateCache != null)
            {
                var forceList = mForcedValidateCache.Where(t => t.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsVerification) != null
                                                             && !mVerifies.Any(v => v.ToolData.Id == t.ToolData.Id)).ToList();
                var orgCount = mVerifies.Count;

                if (mForceValidateIncludesAllUsers)
                {
                    mVerifies.AddRange(forceList);
                }
                else
                {
                    // The status display is non-null here because forceList was filtered on it.
                    mVerifies.AddRange(forceList.Where(
                        t => t.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.Employee.Id == mInfo.CurrentEmployee.Id));
                }

                Common.Log.Write($"Added {mVerifies.Count - orgCount} extra tools with needs verify status to list");
            }

            AdvanceToNextVerify();
        }

        /// <summary>
        /// An empty list, including one that was empty from the start, means success and ends the
        /// process.
        /// </summary>
        private void AdvanceToNextVerify()
        {
            if(mVerifies.Count == 0)
            {
                Common.Log.Write("Process successfully completed");
                Finish();
                return;
            }

            HandleCurrentVerify();
        }

        /// <summary>
        /// Always works on the first tool in the list. It stays there until OnVerifyResult removes
        /// it, which allows a second pass for the same tool.
        /// </summary>
        private void HandleCurrentVerify()
        {
            var verifyTool = mVerifies[0];
            string status = null;

            int? firstVerificationId = null;
            int? secondVerificationId = null;

            // A return check is needed when the tool's info asks for one. It is also needed when
            // the tool is not yet return-verified and either requires it, or has a return
            // verification and is issued to the current employee.
            bool needReturnVerification = verifyTool.ToolData.VerificationInfo.HasFlag(VerificationStatusInfo.ReturnNeeded) || 
                                          (!verifyTool.ReturnVerified &&
                                           (verifyTool.RequiresVerifyToReturn || 
                                            (verifyTool.ToolData.MasterTool.ReturnVerify != null &&
                                             verifyTool.ToolData.IsIssuedForEmployee(mInfo.CurrentEmployee.Id))));

            if(needReturnVerification)
            {
                firstVerificationId = verifyTool.ToolData.MasterTool.ReturnVerify.Value;
                // The overlay gets the not-returned status only while the tool is still marked
                // issued.
                status = verifyTool.Issued ? EnumStrings.ToolStatuses_NotReturned : null;
            }

            // If a return check was already chosen, an issue check with a different id becomes the
            // second one. If the ids are the same, one overlay answers both, and OnVerifyResult
            // then sets ReturnVerified and IssueVerified together.
            if(verifyTool.RequiresVerifyToIssue || verifyTool.ToolData.VerificationInfo.HasFlag(VerificationStatusInfo.IssueNeeded))
            {
                if(firstVerificationId != null)
                {
                    if(firstVerificationId != verifyTool.ToolData.MasterTool.IssueVerify.Value)
                    {
                        secondVerificationId = verifyTool.ToolData.MasterTool.IssueVerify.Value;
                    }
                }
                else
                {
                    firstVerificationId = verifyTool.ToolData.MasterTool.IssueVerify.Value;
                }
            }

            // The two booleans tell the overlay whether the chosen id is the issue or the return
            // verification. The second action publishes a commit overlay for this tool and the
            // current employee.
            if(firstVerificationId != null)
            {
                // The overlay's answer comes as its finish type: accepted is a yes, No a no, and
                // anything else (a cancel) ends the process.
                mVerifyOverlay = new VerificationOverlayVM(mInfo, verifyTool.ToolData, firstVerificationId.Value,
                                                    firstVerificationId == verifyTool.ToolData.MasterTool.IssueVerify,
                                                    firstVerificationId == verifyTool.ToolData.MasterTool.ReturnVerify,
                                                    x => this.OnVerifyResult(x.ToTriStateResponse(), null, firstVerificationId.Value, secondVerificationId), 
                                                    () =>
                                                    {
                                                        mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                                                              new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, verifyTool.ToolData.Id, true, true)); 
                                                    },
                                                    status); 

                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(mVerifyOverlay);
            }
            else //no verification exists for tool at this time, skip it for now...
            {
                Common.Log.Write(Log.Type.Warning, "no verifications found for tool, skipping");
                // Counts as a success with id -1. That id matches neither verification, so no flag
                // changes, UpdateVerificationAfterResponse still receives -1, and the null next id
                // removes the tool.
                OnVerifyResult(true, null, -1, nextVerificationId: null);
            }
        }

        /// <summary>
        /// verified is a three-state answer: null cancels, true and false record the result.
        /// nextVerificationId only decides whether to stay on this tool. The next overlay is chosen
        /// again by HandleCurrentVerify from the tool's updated state.
        /// </summary>
        private void OnVerifyResult(bool? verified, WcfEmployee employee, int verificationId, int? nextVerificationId)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                try
                {
                    lock (mLockObject)
                    {
                        var current = mVerifies[0];

                        if (verified == null)
                        {
                            Common.Log.Write("Process cancelled");
                            Finish();
                        }
                        else
                        {
                            if (verificationId == current.ToolData.MasterTool.ReturnVerify)
                            {
                                // Compared by id, so one answer can set both flags when the issue
                                // and return ids are the same.
                                current.ReturnVerified = verified.Value;
                            }

                            if (verificationId == current.ToolData.MasterTool.IssueVerify)
                            {
                                current.IssueVerified = verified.Value;
                            }

                            if (verified.Value) //cancel out if failure of verification, but still return...
                            {
                                current.ToolData.UpdateVerificationAfterResponse(verified, mInfo.CurrentEmployee, verificationId);
                            }

                            //if successful verification, continue on if another verify exists
                            if (verified.Value && nextVerificationId != null)
                            {
                                HandleCurrentVerify();
                            }
                            else
                            {
                                // A failed check, or the last check for a tool, drops the tool and
                                // moves on.
                                mVerifies.RemoveAt(0);
                                AdvanceToNextVerify();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Finish();
                    throw;
                }
            }, ConditionLocations.ManualResolveUnconfirmedPocketsVerifyResult).Invoke();
        }

        /// <summary>
        /// Built the first time the manual picker needs it, then reused for every later set.
        /// </summary>
        private ImageSource DrawerImageSource
        {
            get
            {
                if(mDrawerImageSource == null)
                {
                    mDrawerImageSource = new TrainedDrawerImageGetter(mDrawerNumber, mInfo.Device.SerialNumber, mInfo.StreamInterface).ImageSource;
                }

                return mDrawerImageSource;
            }
        }

        /// <summary>
        /// A null selection means the picker was cancelled. Otherwise the chosen ids drive
        /// auto-resolution in HandleCurrentSet.
        /// </summary>
        private void OnUserOptionSelected(List<IScreenObject> selectedUsers)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                try
                {
                    lock (mLockObject)
                    {
                        mUserPicker = null;
                        if (selectedUsers == null)
                        {
                            Common.Log.Write("Process cancelled");
                            Finish();
                        }
                        else
                        {
                            mSelectedUserIds = selectedUsers.Select(su => su.Id).ToList();
                            AdvanceToNextSet();
                        }
                    }
                }
                catch (Exception)
                {
                    Finish();
                    throw;
                }
            }, ConditionLocations.ManualResolveUnconfirmedPocketsUserOptionSelected).Invoke();
        }

        private ImageSource mDrawerImageSource = null;
        private PickUsersToResolvePocketsVM mUserPicker;
        private VerificationOverlayVM mVerifyOverlay;

        /// <summary>
        /// Shared by the drawer handler and every result handler, so a close cannot run alongside a
        /// step's own result.
        /// </summary>
        private object mLockObject = new object();

        private PickPocketFromReturnCandidatesVM mManualSetPicker;

        private readonly IDeviceInfo mInfo;
        private readonly int mDrawerNumber;
        private IDrawerStateChangeEventProvider mDrawerChangeEventProvider;

        /// <summary>
        /// Set only by a drawer close, and never reset.
        /// </summary>
        private bool mIsCancelled = false;
    }


}
