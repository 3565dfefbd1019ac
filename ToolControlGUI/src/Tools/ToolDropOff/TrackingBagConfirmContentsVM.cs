/*
 * Lets the user confirm, tool by tool, what a dropped-off tracking container holds, then moves the
 * confirmed tools to a new home location through the drop-off service. Tools start in
 * BagContentsCollection. ConfirmToolCommand and ClearToolCommand move a tool between that
 * collection and ConfirmedCollection, and each collection is shown through its own
 * CollectionViewSource. Accept warns if any tools are still unconfirmed, then ProcessToolsInBag
 * sends the updates, closes the overlay and reports true. Cancel reports false and sends nothing.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolDropOff
{
    public class TrackingBagConfirmContentsVM : AbstractOverlayVM
    {
        private readonly IDisplayManagerInfo mInfo;
        public string Title { get; }
        public string PrimaryDataColumnHeader { get; } = "Part Number";
        /// <summary>
        /// Holds the tools not yet confirmed. Together with ConfirmedCollection it holds the whole
        /// split that Accept checks and processes.
        /// </summary>
        private ObservableCollection<ToolDisplay> BagContentsCollection;
        private ObservableCollection<ToolDisplay> ConfirmedCollection;
        public ICollectionView BagContentsCollectionView { get { return mBagContentsCollectionView?.View; } }
        public ICollectionView ConfirmedCollectionView { get { return mConfirmedCollectionView?.View; } }
        private readonly string mTrackingTag;
        private readonly Action<bool> mCallback;
        /// <summary>
        /// Becomes the new location of every issued tool, and is also passed to the updater.
        /// </summary>
        private readonly int mNewIssuedToolHomeLocId;
        private CollectionViewSource mBagContentsCollectionView;
        private CollectionViewSource mConfirmedCollectionView;

        public ICommand CancelCommand { get; }
        public ICommand AcceptCommand { get; }
        public ICommand ConfirmToolCommand { get; }
        public ICommand ClearToolCommand { get; }
        public ICommand EditInstanceCommand { get; }
        public TrackingBagConfirmContentsVM(IEnumerable<ToolDisplay> dropOffCandidates, string trackingTag, int newIssuedToolHomeLocId, WcfEmployee dropOffEmployee, IDisplayManagerInfo info, Action<bool> callback)
        {
            mInfo = info;
            mTrackingTag = trackingTag;

            Title = "Confirm tracking container contents (dropped off by " + dropOffEmployee.DisplayName + ")";
            ConfirmedCollection = new ObservableCollection<ToolDisplay>();
            mConfirmedCollectionView = new CollectionViewSource() { Source = ConfirmedCollection };
            // The ObservableCollection constructor copies the candidates, so moving items later
            // does not change the caller's sequence.
            BagContentsCollection = new ObservableCollection<ToolDisplay>(dropOffCandidates);
            mBagContentsCollectionView = new CollectionViewSource() { Source = BagContentsCollection };

            Log.Write($"Request to confirm {BagContentsCollection.Count} tools in bag");

            mCallback = callback;
            mNewIssuedToolHomeLocId = newIssuedToolHomeLocId;
            CancelCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => CancelCommandExecute() };
            AcceptCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => AcceptCommandExecute() };
            ConfirmToolCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => { ConfirmToolCommandExecute(x); } };
            ClearToolCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => { ClearToolCommandExecute(x); } };
            EditInstanceCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => { EditInstanceCommandExecute(x); } };

            // Plays the confirm-contents sound once, just before the overlay is published.
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new Common.SoundInfo(ToolControlSystem.Enums.SoundFiles.ConfirmTrackingContainerContents, "Confirm tracking container contents", SoundInfo.PlayOptions.Once));

            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);

        }
        private void CancelCommandExecute()
        {
            OnFinished();
            mCallback?.Invoke(false);
            return;
        }
        /// <summary>
        /// Removes the tool from the unconfirmed list and adds it to the confirmed list only if it
        /// is not already there, so a tool never appears twice. A tool that was not in the bag list
        /// is still added.
        /// </summary>
        private void ConfirmToolCommandExecute(object obj)
        {
            if (obj is ToolDisplay toolDisplay)
            {
                BagContentsCollection.Remove(toolDisplay);
                if (!ConfirmedCollection.Contains(toolDisplay))
                {
                    ConfirmedCollection.Add(toolDisplay);
                }
            }
        }
        /// <summary>
        /// Mirrors ConfirmToolCommandExecute in the opposite direction, putting a tool back among
        /// the unconfirmed ones at most once.
        /// </summary>
        private void ClearToolCommandExecute(object obj)
        {
            if (obj is ToolDisplay toolDisplay)
            {
                ConfirmedCollection.Remove(toolDisplay);
                if (!BagContentsCollection.Contains(toolDisplay))
                {
                    BagContentsCollection.Add(toolDisplay);
                }
            }
        }
        private void EditInstanceCommandExecute(object item)
        {
            Log.Write("User input");
            if (item is ToolDisplay toolDisplay)
            {
                // Opens a session overlay for the chosen tool, on top of this one, for the current
                // employee.
                mInfo.EventManager.GetEvent<OverlayRequestEvent>()
                                    .Publish(new SessionToolOverlayVM(mInfo, mInfo.CurrentEmployee, toolDisplay, false));
            }
        }
        private void AcceptCommandExecute()
        {
            // For example, with 2 of 5 tools still unconfirmed, a dialog asks before continuing.
            // Tools left in BagContentsCollection are not processed.
            if (BagContentsCollection.Count > 0)
            {
                mInfo.EventManager.GetEvent<OverlayRequestEvent>()
                    .Publish(new DialogOverlayVM("You haven't confirmed all the tools.\nUnconfirmed tools will not be moved to this location.\nAre you sure you want to continue?", OnUserContinueWithUnconfirmedToolsResponse, GUIStrings.Continue, GUIStrings.Cancel));
            }
            else
            {
                ProcessToolsInBag();
            }
        }

        /// <summary>
        /// A false answer does nothing, so this overlay stays open for more confirming.
        /// </summary>
        private void OnUserContinueWithUnconfirmedToolsResponse(bool proceed)
        {
            Log.Write($"User input proceed = {proceed}");
            if (proceed)
            {
                ProcessToolsInBag();
            }
            else
            {
                return;
            }
        }
        private void ProcessToolsInBag()
        {
            // Everything runs inside the display handler and the fault wrapper. A throw at any
            // step skips the rest of the lambda, including LogOut, OnFinished and the callback.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OverlayBase,
                mInfo,
                () =>
                {
                    // The tracking tag is released before any tool update is sent.
                    ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
            {
                ((IDropOffDeviceService)mInfo.ServiceInterface).ReleaseTrackingTag(mTrackingTag);
                // One timestamp is taken here and used for every tool update in this batch.
                DateTime updateDateTime = DateTime.UtcNow;
                // tool scans need to be attributed to someone.  Now that the items are in a (potentially multi-user)
                // container, with a single tag, it doesn't make sense to attribute the scan to that user.
                // This call logs in with no user; subsequent update calls must pass in a ToolChangeUpdate object.
                ((IDropOffDeviceService)mInfo.ServiceInterface).LogIn(0, mInfo.CurrentEmployee.Badge, null);
                // Sends one updater call per device location, for confirmed tools only. For
                // example, tools at locations 4, 4 and 9 give two calls: one with two updates for
                // location 4 and one with a single update for location 9.
                foreach (IGrouping<int, ToolControlDatabase.DisplayClasses.ToolDisplay> locIdGrouping in ConfirmedCollection.GroupBy(bc => bc.ToolInfo.DeviceLocationID))
                {
                    List<WcfToolChangeUpdate> updateList = new List<WcfToolChangeUpdate>();
                    foreach (ToolControlDatabase.DisplayClasses.ToolDisplay toolDisplay in locIdGrouping)
                    {
                        // The InProcess status is set before WcfUpdate is built from the tool.
                        toolDisplay.ActivateStatus(ToolStatuses.InProcess, mInfo.CurrentEmployee);
                        // Only issued tools are moved. Each keeps its employee, takes the batch
                        // time and the new home location, and has InTransit cleared.
                        if (toolDisplay.IssuedTool is ToolControlSystem.DisplayClasses.IssuedToolDisplay issuedToolDisplay)
                        {
                            issuedToolDisplay.Update(issuedToolDisplay.Employee, updateDateTime, new WcfLocation() { Id = mNewIssuedToolHomeLocId }, null, null);
                            issuedToolDisplay.IssuedTool.InTransit = false;
                        }

                        updateList.Add(toolDisplay.WcfUpdate(updateDateTime, mInfo.CurrentEmployee));

                    }
                    // Passes the group's source location key along with the new home location id.
                    ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updateList, locIdGrouping.Key, mNewIssuedToolHomeLocId);
                }
                ((IDropOffDeviceService)mInfo.ServiceInterface).LogOut();

                // Runs only after every location group has been sent and the service has been
                // logged out.
                OnFinished();
                mCallback?.Invoke(true);
                return;
            });
        });

        }
    }
}
