/*
 * Runs the overlay where a user confirms which tools are really inside a tracking bag, with the
 * bag's tools starting in the waiting list. A static flag shared by every instance, guarded by a
 * lock, lets only one overlay be active at a time; a second one finishes as soon as it activates.
 * When the user accepts, any tools still unconfirmed lead to a choice between leaving them in the
 * bag, marking them missing through a status assignment, or cancelling. The confirmed tools, and
 * optionally the unconfirmed ones with their status changes, are then sent to the service inside a
 * login and logout. After that the optional callback receives the confirmed tools and the overlay
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Common;


namespace ToolControlGUI.Tools.InProcess
{
    public class TrackingBagConfirmContentsVM : ToolSelectVM<IToolDisplay> 
    {
        /// <summary>
        /// Guards mIsActive, which is shared by all instances.
        /// </summary>
        private static readonly object mLockObject = new object();
        
        private static bool mIsActive = false;

        private readonly ToolDisplayBag mTrackingBag;
        private readonly Action<List<IToolDisplay>> mCallback;

        /// <summary>
        /// Records whether this instance set the shared flag, so that only the owner clears it.
        /// </summary>
        private bool mIsActiveLocal = false;

        public TrackingBagConfirmContentsVM(IEnumerable<IToolDisplay> bagTools, ToolDisplayBag trackingBagDisplay, IDisplayManagerInfo info,
            Action<List<IToolDisplay>> callback = null) : base(info,
            GUIStrings.Confirm + ": " + GUIStrings.TrackingBag + " (" + trackingBagDisplay.IssuedToolDescriptionString + ")",
            GUIStrings.Waiting, GUIStrings.Confirmed, bagTools, null)
        {
            mTrackingBag = trackingBagDisplay;
            mCallback = callback;
            Log.Write($"Request to confirm {NotSelectedCollection.Count} tools in bag");
        }

        public override void Activate()
        {
            base.Activate();

            lock (mLockObject)
            {
                if (mIsActive)
                {
                    Log.Write($"Received request to launch while another confirm overlay is active ... immediately cancelling request");
                    // This instance never claimed the flag, so OnFinished leaves the other
                    // overlay's claim in place.
                    OnFinished();
                    return;
                }

                mIsActive = true;
                mIsActiveLocal = true;

                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(SoundFiles.ConfirmTrackingContainerContents, GUIStrings.ConfirmTrackingContainerContents, SoundInfo.PlayOptions.Once));
            }
        }

        protected override void OnFinished()
        {
            lock (mLockObject)
            {
                // only change to inactive if this instance was the one that was active.
                if (mIsActiveLocal)
                {
                    mIsActive = false;
                    mIsActiveLocal = false; // our local copy will always match the main, but just to keep things clean.
                }
            }

            base.OnFinished();
        }



        protected override void AcceptResults()
        {
            Log.Write("User input");

            // Items still in NotSelectedCollection are the tools the user did not confirm.
            if (NotSelectedCollection.Count > 0)
            {
                var options = new List<SelectableScreenObject>
                {
                    new SelectableScreenObject(1, GUIStrings.LeaveUnconfirmedToolsInBag),
                    new SelectableScreenObject(2, GUIStrings.ToolsAreMissingSetStatus),
                    new SelectableScreenObject(3, GUIStrings.Cancel + ": " + GUIStrings.Process)
                };


                
                // The choice is launched from a background task; the selected option is handled in
                // OnUnconfirmedToolsOptionSelected by its id of 1, 2 or 3.
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DetachmentForm_Btn_Process_UnConfirmedToolsPopup_Show, Info, 
                    () =>
                    {
                        new MultiItemSelectVM(Info, GUIStrings.UnconfirmedToolsAreInBag, options, OnUnconfirmedToolsOptionSelected).Launch();
                    });
            }
            else
            {
                ProcessToolsInBag(false);
            }
        }

        private void OnUnconfirmedToolsOptionSelected(List<IScreenObject> obj)
        {
            // A null or empty selection, or an unknown id, matches no case, so nothing happens and
            // the overlay stays open.
            switch (obj?.FirstOrDefault()?.Id)
            {
                case 1:
                    Log.Write("User selected leave tools in bag");
                    ProcessToolsInBag(false);
                    break;
                case 2:
                    Log.Write("User selected missing tools, set status");
                    // Only ToolDisplay items are handed to the status screen, so personal tools
                    // among the unconfirmed ones get no status change.
                    new ToolStatusAssignToListVM(NotSelectedCollection.Where(t => t is ToolDisplay).Select(t=>t as ToolDisplay).ToList(), Info, null, 
                        OnSetStatusResult).Launch();
                    break;
                case 3: 
                    Log.Write("User selected cancel");
                    OnFinished();
                    break;
            }
        }

        private void OnSetStatusResult(bool accepted)
        {
            Log.Write($"User set status accepted was {accepted}");
            // If the status assignment is not accepted, nothing is sent and the overlay stays
            // open.
            if (accepted)
            {
                ProcessToolsInBag(true); 
            }
        }

        private void ProcessToolsInBag(bool includeUnconfirmedTools)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolDisplay_Dispositioning_ToolDisposition_OnCheckOutTools, Info, () =>
                {
                    var tipUpdates = GetWcfToolInProcess(SelectedCollection);
                    List<WcfToolInProcess> notInBagUpdates;
                    List<WcfToolStatusUpdate> statusUpdates;
                    if (includeUnconfirmedTools)
                    {
                        // One timestamp is shared by every status change in this batch.
                        var eventTime = DateTime.UtcNow;
                        notInBagUpdates = GetWcfToolInProcess(NotSelectedCollection);
                        statusUpdates = NotSelectedCollection.Where(t => t is ToolDisplay)
                            .SelectMany(td => ((ToolDisplay) td).WcfUpdate(eventTime, Info.CurrentEmployee)
                                .ToolStatusChanges)
                            .ToList();
                    }
                    else
                    {
                        // When unconfirmed tools stay in the bag, empty lists are sent for them.
                        statusUpdates = new List<WcfToolStatusUpdate>();
                        notInBagUpdates = new List<WcfToolInProcess>();
                    }

                    // log in using drop off service
                    ServiceOperationWrapper.TryServiceOp_Exception(Info, ConditionLocations.ToolDisplay_Dispositioning_ToolDisposition_OnCheckOutTools,
                        () =>
                        {
                            // LogIn and LogOut enclose the confirm call, so ConfirmTools runs
                            // under the current employee's badge.
                            Info.ServiceInterface.LogIn(0, Info.CurrentEmployee.GetBadge(), null);
                            Info.ServiceInterface.ConfirmTools(tipUpdates.Select(tip => tip.Id).ToList(),
                                notInBagUpdates.Select(tip => tip.Id).ToList(), statusUpdates);
                            Info.ServiceInterface.LogOut();
                        });
                
                    // The callback receives only the confirmed tools, and it runs before the
                    // overlay finishes.
                    mCallback?.Invoke(SelectedCollection.ToList());
                    
                    OnFinished();
                });
        }

        private List<WcfToolInProcess> GetWcfToolInProcess(IEnumerable<IToolDisplay> tds)
        {
            // Each display item is mapped to its matching entry in the bag: personal tools by
            // personal tool id and other tools by tool id. First throws if the bag has no match,
            // and any other item type throws NotImplementedException.
            return tds.Select(c =>
            {
                if (c is DropOffPersonalTool pt)
                {
                    return mTrackingBag.ToolsInProcess.First(tip =>
                        tip.PersonalToolID == pt.PersonalTool.Id);
                }
                
                if (c is ToolDisplay t)
                {
                    return mTrackingBag.ToolsInProcess.First(tip => tip.ToolID == t.Id);
                }

                throw new NotImplementedException();
            }).ToList();
        }
    }
}
