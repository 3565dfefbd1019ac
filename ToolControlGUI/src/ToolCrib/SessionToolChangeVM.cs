/*
 * Backs a screen for one selected session tool: it lists that tool's instances as
 * ToolInstanceDisplay rows in a grouped, sorted collection view and turns scans into issue or
 * return actions. ChangeSelection stores the session tool and calls Refresh, which rebuilds the
 * rows. UpdateFiltering stores a search text and label, and UseFilterGrouping uses them to decide
 * how each row is grouped. ReturnMode chooses between issuing and returning for non-durable tools,
 * and each change to it re-sorts the view and plays a mode sound. When no action is possible, a
 * sound event is published instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Data;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlGUI.ToolCrib
{
    public class SessionToolChangeVM : NotifyPropertyChangedBase
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// When this is null, ToolScanned ignores every scan. Otherwise it is passed to each row
        /// and to every issue or return call.
        /// </summary>
        private readonly WcfEmployee mResponsibleEmployee;

        private SessionToolDisplay mSessionTool;
        public SessionToolDisplay SessionTool
        {
            get { return mSessionTool; }
            private set { mSessionTool = value; OnPropertyChanged(nameof(SessionTool)); }
        }

        public MasterToolIdCardVM IdCard { get; }

        public SessionToolChangeVM(IDisplayManagerInfo info, WcfEmployee responsibleEmployee)
        {
            mInfo = info;
            mResponsibleEmployee = responsibleEmployee;
            // The collection and its default view are built inside this UI-thread launch.
            // DeferRefresh makes the sort and the grouping take effect together in a single
            // refresh.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mTools = new ObservableCollectionRange<ToolInstanceDisplay>();
                ToolInstancesCollectionView = CollectionViewSource.GetDefaultView(mTools);
                using (ToolInstancesCollectionView.DeferRefresh())
                {
                    // Ascending order matches issue mode, which is where ReturnMode starts
                    // (false). ReturnModeChanged switches this sort to descending while in return
                    // mode.
                    ToolInstancesCollectionView.SortDescriptions.Add(new SortDescription(nameof(ToolInstanceDisplay.GroupingLabel) + ".Id", ListSortDirection.Ascending));
                    PropertyGroupDescription pgd = new PropertyGroupDescription(nameof(ToolInstanceDisplay.GroupingLabel) + ".DisplayName");
                    ToolInstancesCollectionView.GroupDescriptions.Add(pgd);
                }
            });

            IdCard = new MasterToolIdCardVM(info);
            // Executing flips ReturnMode, and its setter then re-sorts the view and plays the mode
            // sound. CanExecute always returns true.
            ReturnModeToggleCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                                                          ConditionLocations.SqlInvalidQtyIssue | ConditionLocations.SqlInvalidQtyReturn | ConditionLocations.ConfirmIssue | ConditionLocations.ConfirmReturn | ConditionLocations.ConfirmCancelIssue | ConditionLocations.ConfirmCancelReturn | ConditionLocations.ConfirmIssue,
                                                          HandlerType.DisplayOverlay_Background, true)
            {
                ExecuteDelegate = (object x) => { ReturnMode = !ReturnMode; },
                CanExecuteDelegate = (object x) => { return true; }
            };
        }

        public void ChangeSelection(SessionToolDisplay tool)
        {
            SessionTool = tool;
            // A null selection passes -1 to the id card.
            IdCard.ChangeSelectionId(tool?.MasterTool.Id ?? -1);
            // A null tool forces a full rebuild of the rows rather than one limited to a single
            // master tool.
            Refresh(null);
        }

        /// <summary>
        /// Stores the filter, then recomputes the grouping label of each existing row against it.
        /// The final refresh makes the view regroup and re-sort. Rows built later by Refresh pick
        /// up the same filter.
        /// </summary>
        public void UpdateFiltering((string seachData, string searchLabel) filterData)
        {
            mFilterData = filterData;
            foreach (ToolInstanceDisplay instance in mTools)
            {
                instance.GroupingLabel = instance.GetGroupingLabel(UseFilterGrouping(instance.Tool));
            }
            BaseThreadHelper.RefreshOnUIThread(ToolInstancesCollectionView, true);
        }

        public void Refresh(ToolDisplay tool)
        {
            if (SessionTool == null)
            {
                return;
            }
            // The rows are rebuilt only for a full refresh (null) or when the changed tool belongs
            // to the selected master tool. For example, with master tool 5 selected, a change to a
            // tool whose MasterToolID is 7 leaves the rows untouched.
            if (tool == null || SessionTool.MasterTool.Id == tool.ToolInfo.MasterToolID)
            {
                // ClearAndAddRange replaces all rows. Each new row is built with the current
                // filter-grouping decision for its tool.
                mTools.ClearAndAddRange(SessionTool?.Tools.Select(t => new ToolInstanceDisplay(mInfo, t, mResponsibleEmployee, UseFilterGrouping(t)))?.ToList());
            }
        }

        /// <summary>
        /// Returns true when the active filter applies to this tool. An empty search text or label
        /// always returns false. Matching uses string.Contains, which is ordinal and
        /// case-sensitive. For example, with label SerialNumber and search text "12", serial "A123"
        /// matches but "a12" does not.
        /// </summary>
        public bool UseFilterGrouping(ToolDisplay toolDisplay)
        {
            if (string.IsNullOrEmpty(mFilterData.seachData) || string.IsNullOrEmpty(mFilterData.searchLabel))
            {
                return false;
            }

            // Part number and description return true for any tool, without checking its data. Tag
            // first checks the master tool's tag; the tool's own tag is checked further down.
            if (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.PartNumber) ||
                mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.Description) ||
                (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.Tag) && (toolDisplay.MasterTool.Tag?.Contains(mFilterData.seachData) ?? false)))
            {
                return true;
            }
            // The employee, work location and work order checks go through IssuedTool. A tool that
            // is not issued gives null, which ?? turns into false.
            if (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.Employee) &&
                (toolDisplay.IssuedTool?.Employee?.DisplayName.Contains(mFilterData.seachData) ?? false))
            {
                return true;
            }
            if (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.WorkLocation) &&
                (toolDisplay.IssuedTool?.Location?.Name.Contains(mFilterData.seachData) ?? false))
            {
                return true;
            }
            if (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.WorkOrder) &&
                (toolDisplay.IssuedTool?.WorkOrder?.Contains(mFilterData.seachData) ?? false))
            {
                return true;
            }
            if (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.Tag) && (toolDisplay.ToolInfo.Tag?.Contains(mFilterData.seachData) ?? false))
            {
                return true;
            }
            if (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.CustomerId) && (toolDisplay.ToolInfo.CustomerID?.Contains(mFilterData.seachData) ?? false))
            {
                return true;
            }
            if (mFilterData.searchLabel.Equals(ToolControlSystem.LocalizedText.GUIStrings.SerialNumber) && (toolDisplay.ToolInfo.SerialNumber?.Contains(mFilterData.seachData) ?? false))
            {
                return true;
            }
            return false;
        }

        public ICollectionView ToolInstancesCollectionView { get; private set; }


        /// <summary>
        /// This defaults to (null, null), so UseFilterGrouping returns false until UpdateFiltering
        /// is called.
        /// </summary>
        private (string seachData, string searchLabel) mFilterData;
        private ObservableCollectionRange<ToolInstanceDisplay> mTools;
        /// <summary>
        /// For durable tools the branch order sets the priority: cancel a cancellable issue, then
        /// cancel a cancellable return, then return, then issue one if quantity is available.
        /// ReturnMode is ignored for these tools. So scanning the same durable tool again undoes
        /// the pending action rather than starting a new one.
        /// </summary>
        public void ToolScanned(ToolDisplay tool)
        {
            if (mResponsibleEmployee == null)
            {
                return;
            }

            if (tool.MasterTool.IssueBehavior.IsDurable())
            {
                if (tool.CanCancelIssue())
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DuplicateScanIssueCancelled, null, SoundInfo.PlayOptions.Once));
                    tool.IssueCancel(0m);
                }
                else if (tool.CanCancelReturn())
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DuplicateScanReturnCancelled, null, SoundInfo.PlayOptions.Once));
                    tool.ReturnCancel(1m);
                }
                else if (tool.CanReturn())
                {
                    tool.Return();
                }
                else if (tool.QuantityAvailable > 0)
                {
                    tool.IssueOne(mResponsibleEmployee, mInfo.EventInfo);
                }
                else
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ZeroQuantityAvailable, null, SoundInfo.PlayOptions.Once));
            }
            else
            {
                if (ReturnMode)
                {
                    if (tool.CanReturn())
                    {
                        tool.Return();
                    }
                    else
                    {
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NoQuantityToReturn, null, SoundInfo.PlayOptions.Once));
                    }
                }
                else
                {
                    if (tool.QuantityAvailable > 0)
                    {
                        tool.IssueOne(mResponsibleEmployee, mInfo.EventInfo);
                    }
                    else
                    {
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ZeroQuantityAvailable, null, SoundInfo.PlayOptions.Once));
                    }
                }
            }
        }

        /// <summary>
        /// Only acts when exactly one candidate remains: issued tools in return mode, or tools with
        /// available quantity in issue mode. With zero or several candidates it publishes a sound
        /// and changes nothing. For example, two issued tools in return mode give the
        /// SelectToolToReturn sound and no return.
        /// </summary>
        public SessionToolDisplay SessionToolScanned(List<SessionToolDisplay> sessionTools)
        {
            SessionToolDisplay ret = null;
            if (ReturnMode)
            {
                List<SessionToolDisplay> sessionToolsCanBeReturned = sessionTools.Where(st => st.IsIssued).ToList();
                switch (sessionToolsCanBeReturned.Count)
                {
                    case 0:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.NoQuantityToReturn, null, SoundInfo.PlayOptions.Once));
                        break;
                    case 1:
                        ret = sessionToolsCanBeReturned.First();
                        ret.Return(mResponsibleEmployee);
                        break;
                    default:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SelectToolToReturn, null, SoundInfo.PlayOptions.Once));
                        break;
                }
            }
            else
            {
                List<SessionToolDisplay> sessionToolsCanBeIssued = sessionTools.Where(st => st.QuantityAvailable > 0).ToList();
                switch (sessionToolsCanBeIssued.Count)
                {
                    case 0:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ZeroQuantityAvailable, null, SoundInfo.PlayOptions.Once));
                        break;
                    case 1:
                        ret = sessionToolsCanBeIssued.First();
                        ret.Issue(mResponsibleEmployee);
                        break;
                    default:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SelectToolToIssue, null, SoundInfo.PlayOptions.Once));
                        break;
                }
            }
            // Returns the tool that was acted on. Otherwise it returns the first tool not managed
            // out of box, then the first tool that is, and null for an empty list.
            return ret ?? sessionTools.FirstOrDefault(st => !st.IsManagedOutOfBox) ?? sessionTools.FirstOrDefault(st => st.IsManagedOutOfBox);
        }

        private bool mReturnMode;
        public bool ReturnMode
        {
            get { return mReturnMode; }
            // The setter does not compare with the old value. Every assignment, even of the same
            // value, re-sorts the view and plays a sound.
            set { mReturnMode = value; ReturnModeChanged(); OnPropertyChanged(nameof(ReturnMode)); }
        }

        public ICommand ReturnModeToggleCommand { get; }

        /// <summary>
        /// Replaces the only sort description with a descending one in return mode, or an ascending
        /// one otherwise. The sound is chosen inside the UI-thread delegate and published after the
        /// launch call returns.
        /// </summary>
        private void ReturnModeChanged()
        {
            SoundFiles soundFile = default;
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(delegate
            {
                ToolInstancesCollectionView.SortDescriptions.Clear();
                if (ReturnMode)
                {
                    ToolInstancesCollectionView.SortDescriptions.Add(new SortDescription(nameof(ToolInstanceDisplay.GroupingLabel) + ".Id", ListSortDirection.Descending));
                    soundFile = SoundFiles.ToolReturnMode;
                }
                else
                {
                    ToolInstancesCollectionView.SortDescriptions.Add(new SortDescription(nameof(ToolInstanceDisplay.GroupingLabel) + ".Id", ListSortDirection.Ascending));
                    soundFile = SoundFiles.ToolIssueMode;
                }
            });
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(soundFile, null, SoundInfo.PlayOptions.Once));
        }
    }
}
