/*
 * Runs the bag pick-up overlay, where bags move between a candidate list and a pick-up list. A bag
 * moves through the set and clear commands, or by scanning its tag while the overlay is active.
 * The scan subscription is made in Activate and removed in OnFinished, so scans reach this overlay
 * only between those calls. Processing hands every selected tool to the current employee, marks it
 * in transit and clears its waiting-for-courier status. All the changes then go to the service in
 * one PickUpTools call, after which the selection is emptied and a sound and a message overlay are
 * published.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlSystem;
using ToolControlGUI.Shared;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ToolDropOff {
    public class ToolPickUpSelectVM : AbstractOverlayVM {
        /// <summary>
        /// Supplies the event manager, the service interface and the current employee used
        /// throughout.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;
        private readonly WcfDropOffDeviceLogInInfo mDropOffLogInInfo;

        CollectionViewSource mCandidateCollectionView;
        CollectionViewSource mPickUpCollectionView;

        /// <summary>
        /// The primary column shows bag tags, so its header is the localized tag label.
        /// </summary>
        public string PrimaryDataColumnHeader { get; } = GUIStrings.Tag;


        /// <summary>
        /// Every bag starts as a candidate, with no filtering, and bagsForPickup must not be null.
        /// </summary>
        public ToolPickUpSelectVM(List<ToolDisplayBag> bagsForPickup,
                                  IDisplayManagerInfo info,
                                  WcfDropOffDeviceLogInInfo dropOffInfo) {

            mInfo = info;
            mDropOffLogInInfo = dropOffInfo;

            CandidateCollection = new ObservableCollection<ToolDisplayBag>(bagsForPickup);
            PickUpCollection = new ObservableCollection<ToolDisplayBag>();

            mCandidateCollectionView = new CollectionViewSource() { Source = CandidateCollection };
            mPickUpCollectionView = new CollectionViewSource() { Source = PickUpCollection };

            SetToolPickUpCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SetToolPickUpCommandExecute(x)
            };

            ClearToolPickUpCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ClearToolPickUpCommandExecute(x)
            };

            CancelCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => OnFinished()
            };

            // Needing at least one bag here is what keeps First() in ProcessSelectedPickUpItems
            // from meeting an empty list.
            ProcessSelectedItemsCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => PickUpCollection.Count > 0,
                ExecuteDelegate = x => ProcessSelectedItemsCommandExecute()
            };

             // Published after all state is set up, so the overlay shown is complete.
             mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }


        #region Public Properties

        public ObservableCollection<ToolDisplayBag> CandidateCollection { get; set; }
        public ObservableCollection<ToolDisplayBag> PickUpCollection { get; set; }

        public ICollectionView CandidateCollectionView => mCandidateCollectionView?.View;
        public ICollectionView PickUpCollectionView => mPickUpCollectionView?.View;
        #endregion


        #region Command Properties

        public ICommand CancelCommand { get; }
        public ICommand SetToolPickUpCommand { get; }
        public ICommand ClearToolPickUpCommand { get; }
        public ICommand ProcessSelectedItemsCommand { get; }
        #endregion


        #region Command Implimentation

        /// <summary>
        /// The scan handler runs on the UI thread, and the true argument keeps a strong reference
        /// to the subscriber. The matching Unsubscribe in OnFinished is what stops this overlay
        /// from handling scans after it closes.
        /// </summary>
        public override void Activate() {

            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived, ThreadOption.UIThread, true);
            base.Activate();
        }


        /// <summary>
        /// Unsubscribes before the base finish so no scan arrives while the overlay is closing.
        /// </summary>
        protected override void OnFinished() {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);
            base.OnFinished();
        }

        /// <summary>
        /// Tags match ignoring case, so a scan of ab12 finds the bag tagged AB12. Candidates are
        /// checked first. A bag already in the pick-up list and a tag found in neither list each
        /// get their own spoken message with no sound file.
        /// </summary>
        private void OnUserScanReceived(UserScanData scanData) {
            Log.Write(scanData.LogInfo());

            var scanString = scanData.ScanValue;

            // If several bags share a tag, only the first match moves.
            var candidate = CandidateCollection.FirstOrDefault(c => string.Equals(c.BagTag, scanString, StringComparison.OrdinalIgnoreCase));
            if (candidate != null) {
                MoveBagToPickUp(candidate);
            } else {
                var pickUp = PickUpCollection.FirstOrDefault(pu => string.Equals(pu.BagTag, scanString, StringComparison.OrdinalIgnoreCase));
                if (pickUp != null) {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None,
                                                                                           "Bag already scanned for pickup",
                                                                                           SoundInfo.PlayOptions.Once));
                } else {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None,
                                                                                           "Unknown tag scanned",
                                                                                           SoundInfo.PlayOptions.Once));
                }
            }
            
        }

        /// <summary>
        /// The Contains check means the tool-count sound plays only when the bag is actually added.
        /// </summary>
        private void MoveBagToPickUp(ToolDisplayBag bag) {
            if (bag != null) {
                CandidateCollection.Remove(bag);
                if (!PickUpCollection.Contains(bag)) {
                    PickUpCollection.Add(bag);
                    // ToolsInBag must not be null; one tool reads Contains 1 tool and three read
                    // Contains 3 tools.
                    var toolCount = bag.ToolsInBag.Count;
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Issue1,
                                                                                           $"Contains {toolCount} {(toolCount == 1 ? "tool" : "tools")}",
                                                                                           SoundInfo.PlayOptions.Once));
                }
            }
        }

        /// <summary>
        /// The cancel sound plays only when the bag was not already a candidate.
        /// </summary>
        private void MoveBagToCandidates(ToolDisplayBag bag) {
            if (bag != null) {
                PickUpCollection.Remove(bag);
                if (!CandidateCollection.Contains(bag)) {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Return1,
                                                                                           "Cancel",
                                                                                           SoundInfo.PlayOptions.Once));
                    CandidateCollection.Add(bag);
                }
            }
        }

        /// <summary>
        /// Command parameters that are not a ToolDisplayBag are ignored.
        /// </summary>
        private void SetToolPickUpCommandExecute(object obj) {
            if (obj is ToolDisplayBag bag) {
                MoveBagToPickUp(bag);
            }
        }


        /// <summary>
        /// Same type check as the set command, with the move reversed.
        /// </summary>
        private void ClearToolPickUpCommandExecute(object obj) {
            if (obj is ToolDisplayBag bag) {
                MoveBagToCandidates(bag);
            }
        }

        private void ProcessSelectedItemsCommandExecute() {
            ProcessSelectedPickUpItems();
        }



        private void ProcessSelectedPickUpItems() {
            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocations.Tool_ProcessSelectedPickUpItems,
                mInfo, () => {
                    ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => {
                        // One timestamp for every tool update in this pick-up.
                        var ts = DateTime.UtcNow;
                        var toolChanges = new List<WcfToolChangeUpdate>();
                        // This counts bags, not tools, and it is taken before Clear below empties
                        // the list.
                        var pickUpCount = PickUpCollection.Count;

                        foreach (var bag in PickUpCollection) {
                            foreach (var currTool in bag.ToolsInBag) {
                                // The tool moves to the current employee while its location,
                                // generic location and work order stay the same; a missing
                                // IssuedTool passes nulls.
                                currTool.IssuedToolUpdate(mInfo.CurrentEmployee, ts, currTool.IssuedTool?.Location, currTool.IssuedTool?.LocationGeneric, currTool.IssuedTool?.WorkOrder);
                                // In-transit is set only when the nested issued record exists.
                                if (currTool.IssuedTool?.IssuedTool != null) {
                                    currTool.IssuedTool.IssuedTool.InTransit = true;
                                }

                                // A tool without a waiting-for-courier status gets null here, and
                                // the clear is skipped.
                                var status = currTool.GetToolStatusDisplay(ToolStatuses.WaitingForCourier);
                                status?.Clear();
                                toolChanges.Add(currTool.WcfUpdate(ts, mInfo.CurrentEmployee));
                            }
                        }
                        // This takes the first tool of the first bag, so that bag must hold at
                        // least one tool or First() throws.
                        var locationId = PickUpCollection.First().ToolsInBag.First().ToolInfo.DeviceLocationID; //cannot have multiple pickup devices
                        // One service call covers the tools of every selected bag.
                        mInfo.ServiceInterface.PickUpTools(toolChanges, locationId);
                        // Runs only after PickUpTools returns, so an exception leaves the
                        // selection in place.
                        PickUpCollection.Clear();

                        // The sound index rises one slot per bag from Issue1, with
                        // IssueMore as the ceiling. For example, 2 bags gives Issue1
                        // + 1.
                        var soundFile = (SoundFiles)Math.Min(((int)SoundFiles.Issue1 + pickUpCount - 1), (int)SoundFiles.IssueMore);
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(soundFile,
                                                                                               $"{GUIStrings.ToolIssue} {pickUpCount}",
                                                                                               SoundInfo.PlayOptions.Once));

                        // Shown only when the whole batch completes.
                        mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("Success.  Remove selected items."));
                    });
                }, null);
        }
        #endregion
    }
}
