/*
 * Runs the drop-off selection overlay: the constructor keeps only candidate tools not already at
 * the drop-off location, wraps the candidate and drop-off lists in views, wires the commands and
 * publishes itself as an overlay. A tool enters the drop-off list only when the reason overlay
 * calls back with accept. Declining or clearing undoes the tool's unprotected statuses and returns
 * non-personal tools to the candidates. Processing first asks for a tag scan, and a non-blank scan
 * becomes the bag tag. The selected tools are then sent to the service one device-location group
 * at a time, followed by a sound and a message overlay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolDropOff {
    public class ToolDropOffSelectVM : AbstractOverlayVM {
        /// <summary>
        /// Supplies the event manager, the service interface and the current employee used by every
        /// step below.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// The location tools are dropped at; it filters the candidates in the constructor and
        /// becomes each processed tool's new location.
        /// </summary>
        private int mDropOffLocationIdTemp;
        private WcfDropOffDeviceLogInInfo mDropOffLogInInfo;
        /// <summary>
        /// Backing view sources for the two lists; the views reach the UI through the properties
        /// that read View.
        /// </summary>
        CollectionViewSource mCandidateCollectionView;
        CollectionViewSource mDropOffCollectionView;

        public string TargetEmployeeName { get; }
        /// <summary>
        /// Read by AddPersonalToolCommand's CanExecute, so while this is false the personal tool
        /// path cannot start.
        /// </summary>
        public bool SupportsPersonalTool { get; } = false;
        public bool SupportsChangingSelectedUser { get; } = false;
        public string PrimaryDataColumnHeader { get; } = "Part Number";


        /// <summary>
        /// dropOffCandidates, targetEmployee and each candidate's IssuedTool are dereferenced here,
        /// so none of them may be null.
        /// </summary>
        public ToolDropOffSelectVM(List<ToolDisplay> dropOffCandidates,
                                         WcfEmployee targetEmployee,
                                         IDisplayManagerInfo info,
                                         WcfDropOffDeviceLogInInfo dropOffInfo,
                                         int dropOffDeviceLocationId) {

            mInfo = info;
            mDropOffLogInInfo = dropOffInfo;
            TargetEmployeeName = targetEmployee.DisplayName;
            mDropOffLocationIdTemp = dropOffDeviceLocationId;

            // A tool with no location gives null, which never equals the id, so it stays a
            // candidate; with id 7, a tool at location 3 is kept and one at location 7 is dropped.
            CandidateCollection = new ObservableCollection<ToolDisplay>(dropOffCandidates.Where(doc => doc.IssuedTool.Location?.Id != mDropOffLocationIdTemp));
            DropOffCollection = new ObservableCollection<ToolDisplay>();

            mCandidateCollectionView = new CollectionViewSource() { Source = CandidateCollection };
            mDropOffCollectionView = new CollectionViewSource() { Source = DropOffCollection };

            SetToolDropOffCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SetToolDropOffCommandExecute(x)
            };

            ClearToolDropOffCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => ClearToolDropOffCommandExecute(x)
            };

            CancelCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => OnFinished()
            };

            AddPersonalToolCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => SupportsPersonalTool,
                ExecuteDelegate = x => AddPersonalToolCommandExecute()
            };

            // CanExecute reads the drop-off count when it is queried, so processing needs at least
            // one selected tool and dropOffCount later is at least 1.
            ProcessSelectedItemsCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => DropOffCollection.Count > 0,
                ExecuteDelegate = x => ProcessSelectedItemsCommandExecute()
            };

            // Published last, after every collection and command exists, so the overlay shown is
            // fully built.
            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }


        #region Public Properties

        public ObservableCollection<ToolDisplay> CandidateCollection { get; set; }
        public ObservableCollection<ToolDisplay> DropOffCollection { get; set; }

        public ICollectionView CandidateCollectionView => mCandidateCollectionView?.View;
        public ICollectionView DropOffCollectionView => mDropOffCollectionView?.View;
        #endregion


        #region Command Properties

        public ICommand CancelCommand { get; }
        public ICommand ChangeSelectedUserCommand { get; }
        public ICommand AddPersonalToolCommand { get; }
        public ICommand SetToolDropOffCommand { get; }
        public ICommand ClearToolDropOffCommand { get; }
        public ICommand ProcessSelectedItemsCommand { get; }
        #endregion


        #region Command Implimentation


        private void ChangeSelectedUserCommandExecute() {

        }

        /// <summary>
        /// Starts the chain: personal tool entry, then reason selection, then a move or a clear
        /// through OnDropOffReasonSelected.
        /// </summary>
        private void AddPersonalToolCommandExecute() {
            new PersonalToolInfoEntryVM(mInfo, OnPersonalToolInfoEntered);
        }


        /// <summary>
        /// A null tool ends the chain with nothing changed.
        /// </summary>
        private void OnPersonalToolInfoEntered(ToolDisplay tool) {
            if (tool != null) {
                new DropoffReasonSelectVM(tool, mInfo, OnDropOffReasonSelected);
            }
        }

        /// <summary>
        /// Declining runs the same path as the clear command, so any status changes made while
        /// choosing a reason are undone.
        /// </summary>
        private void OnDropOffReasonSelected(ToolDisplay tool, bool accept) {
            if (accept) {
                MoveToolToDropOff(tool);
            } else {
                ClearToolDropOffCommandExecute(tool);
            }
        }


        /// <summary>
        /// The Contains check keeps the drop-off list free of duplicates if the same tool is
        /// accepted twice.
        /// </summary>
        private void MoveToolToDropOff(ToolDisplay tool) {
            if (tool != null) {
                CandidateCollection.Remove(tool);
                if (!DropOffCollection.Contains(tool)) {
                    DropOffCollection.Add(tool);
                }
            }
        }

        /// <summary>
        /// Selecting a tool does not move it; it moves only once the reason overlay accepts.
        /// </summary>
        private void SetToolDropOffCommandExecute(object obj) {
            if (obj is ToolDisplay tool) {
                new DropoffReasonSelectVM(tool, mInfo, OnDropOffReasonSelected);
            }
        }


        /// <summary>
        /// Statuses are undone before removal. A tool with Id -1 is never put into the candidate
        /// list.
        /// </summary>
        private void ClearToolDropOffCommandExecute(object obj) {
            if (obj is ToolDisplay tool) {
                UndoStatusChangesForTool(tool);
                DropOffCollection.Remove(tool);
                if (!IsPersonalTool(tool) && !CandidateCollection.Contains(tool)) {
                    CandidateCollection.Add(tool);
                }
            }
        }

        private void UndoStatusChangesForTool(ToolDisplay tool) {
            // ToList takes a snapshot so the loop does not walk the live status list while Undo
            // runs; protected statuses are left as they are.
            foreach (var ts in tool.ToolStatuses.Where(ts => !ts.StatusType.Protected).ToList()) {
                ts.Undo();
            }
        }


        private void ProcessSelectedItemsCommandExecute() {
            StartAcquireTagScan();
        }

        /// <summary>
        /// The scanned text comes back through OnTagScanReceived and is used as the bag tag for
        /// every group.
        /// </summary>
        private void StartAcquireTagScan() {
            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new UserScanRequestVM(
                    ToolControlSystem.LocalizedText.GUIStrings.TagScanPrompt,
                    OnTagScanReceived,
                    mInfo.EventManager));
        }

        /// <summary>
        /// Every scan is logged; a blank or whitespace scan ends here and leaves the selection
        /// untouched.
        /// </summary>
        private void OnTagScanReceived(string scanResult) {
            Log.Write(scanResult);           
            if (string.IsNullOrWhiteSpace(scanResult)) {
               
            } else {

                ProcessSelectedToolsForDropOff(scanResult);
            }
        }



        private void ProcessSelectedToolsForDropOff(string bagTag) {
            ExceptionHelper.ExceptionDisplayHandler(
                ConditionLocations.Tool_ProcessSelectedStorageAreaChanges_InvMan,
                mInfo, () => {
                    ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => {
                        // One timestamp is shared by every WcfUpdate in the batch, while
                        // IssuedTool.Update below takes its own time.
                        var ts = DateTime.UtcNow;

                        // Counted before any group is removed, so the sound and text report how
                        // many tools were selected.
                        var dropOffCount = DropOffCollection.Count;

                        // Each location group becomes one DropOffTools call; tools at locations 4,
                        // 4 and 9 give two calls, keyed 4 and 9.
                        foreach (var group in DropOffCollection.GroupBy(tg => tg.ToolInfo.DeviceLocationID)) { //DeviceLocationID = -1 when attached to Logged in Employee
                            // Tools in a -1 group get no update and no service call, and they stay
                            // in the drop-off list.
                            if(group.Key == -1) {   //NOTE: you currently can't remote another users drop off device, so we should never see here
                                //this should be the personal tool, we can't issue that to a drop off device
                            } else {

                                var toolChanges = new List<WcfToolChangeUpdate>();
                                foreach (var currTool in group) {
                                    // Keeps the tool's employee and moves it to the drop-off
                                    // location.
                                    currTool.IssuedTool.Update(currTool.IssuedTool.Employee,
                                                 DateTime.UtcNow,
                                                 new WcfLocation { Id = mDropOffLocationIdTemp },
                                                 null,
                                                 null);
                                    currTool.ActivateStatus(ToolStatuses.WaitingForCourier,
                                                              currTool.IssuedTool.Employee);                                                                  
                                    toolChanges.Add(currTool.WcfUpdate(ts, mInfo.CurrentEmployee));
                                }

                                // The group key is passed as the device location and the same bag
                                // tag goes with every group.
                                mInfo.ServiceInterface.DropOffTools(toolChanges, group.Key, bagTag); //DropOffDeviceLocationID

                                //kind of a hack
                                foreach (var removeMe in group) {
                                    // GroupBy buffers its whole source on first enumeration, so
                                    // removing from DropOffCollection here does not disturb the
                                    // outer loop. A group is removed only after its service call
                                    // returns.
                                    DropOffCollection.Remove(removeMe);
                                }
                            }
                        };      

                        // The sound index moves up one enum slot per tool, starting at
                        // Return1. For example, 3 tools gives Return1 + 2.
                        // Math.Min keeps it at ReturnMore or below.
                        var soundFile = (SoundFiles)Math.Min(((int)SoundFiles.Return1 + dropOffCount - 1), (int)SoundFiles.ReturnMore);
                        // The spoken text is the localized return label followed by the count, for
                        // example the label and 3.
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(soundFile,
                                                                                               $"{GUIStrings.ToolReturn} {dropOffCount}",
                                                                                               SoundInfo.PlayOptions.Once));

                        // Shown only after every group has been sent without an exception
                        // escaping.
                        mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("Place tool bag in drop box."));
                    });
                }, null);
        }

        /// <summary>
        /// Id -1 marks a personal tool.
        /// </summary>
        private bool IsPersonalTool(ToolDisplay tool) {
            return tool.Id == -1;
        }
        #endregion
    }
}
