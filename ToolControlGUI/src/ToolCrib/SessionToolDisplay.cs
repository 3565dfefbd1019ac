/*
 * Groups several ToolDisplay copies of one master tool into a single crib row. It derives the
 * row's flags and available quantity from the copies, and turns a typed issue or return quantity
 * into one-at-a-time changes on them. The constructors take the shared MasterTool, IssueUnit and
 * IsManagedOutOfBox from the first copy, hook each copy's ChangedCallbacks so any change reruns
 * RefreshConditions, and fill Tools on the UI thread. Setting QuantityIssuing or QuantityReturning
 * records a pending value, then calls Issue or Return repeatedly, or cancels from the last
 * cancellable copy, until the totals match. Issue and Return refuse when copies must be told apart
 * and publish a sound instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlGUI.ToolCrib;
using Common;

namespace ToolControlGUI.ToolCrib
{
    public class SessionToolDisplay : AbstractToolDisplay
    {
        /// <summary>
        /// Called after RefreshConditions whenever one of the grouped copies reports a change; may
        /// be null.
        /// </summary>
        private readonly Action<ToolDisplay> mToolChangedCallback;
        /// <summary>
        /// Employee passed to Issue and Return when the quantity setters step toward a typed
        /// target.
        /// </summary>
        private readonly WcfEmployee mResponsibleEmployee;
        private readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// While a change is pending this reads back the requested value; otherwise it is the sum
        /// over copies of AdjustedIssuedQuantity above the already-issued quantity.
        /// </summary>
        public decimal QuantityIssuing
        {
            get => mPendingQuantityIssuing ?? QuantityIssuingGetter();
            set
            {
                if (QuantityIssuing != value)
                {
                    if (value < 0)
                        value = 0;
                    // The old total is captured before the pending value is set, because once
                    // mPendingQuantityIssuing is set the getter returns the target itself.
                    var quantityIssuing = QuantityIssuing;
                    // Until the background step clears it, the getter reports the requested value,
                    // so the bound field keeps showing what was typed.
                    mPendingQuantityIssuing = value;
                    ThreadHelper.LaunchOnUIThreadWithDisplayHandlerAsync(ConditionLocations.SCT_RADIO_QUANTITY_ISSUING, mInfo,
                        () =>
                        {
                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SCT_RADIO_QUANTITY_ISSUING, mInfo,
                                () =>
                                {
                                    if (value > quantityIssuing)
                                    {
                                        // Asking for more than QuantityAvailable plays a warning
                                        // sound, and the step count is capped at the available
                                        // amount: going from 2 to 7 with 3 available issues 3.
                                        if (value - quantityIssuing > QuantityAvailable)
                                            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InsufficientQuantityAvailable));
                                        var change = Math.Min(value - quantityIssuing, QuantityAvailable);
                                        // Each pass issues one unit; a false from Issue stops
                                        // early, so the total can end short of the target.
                                        for (var i = 0; i < change; i++)
                                            if (!Issue(mResponsibleEmployee))
                                                break;
                                    }
                                    else
                                    {
                                        // Lowering walks back from the last copy whose issue can
                                        // be cancelled, recomputing the total after each cancel;
                                        // the loop ends at the target or when no copy can be
                                        // cancelled.
                                        while (quantityIssuing > value)
                                        {
                                            var lastDisplay = Tools.LastOrDefault(x => x.CanCancelIssue());
                                            if (lastDisplay == null)
                                                break;
                                            // Trace: total 5, target 2, last copy
                                            // AdjustedIssuedQuantity 4 gives max(4 - 3, 0) = 1;
                                            // the floor keeps the argument at 0 when the excess is
                                            // larger than that copy's adjustment.
                                            var change = Math.Max(lastDisplay.AdjustedIssuedQuantity - (quantityIssuing - value), 0);
                                            lastDisplay?.IssueCancel(change);
                                            quantityIssuing = QuantityIssuingGetter();
                                        }
                                    }
                                    // Clearing the pending value and notifying makes the getter
                                    // switch back to the computed sum, which may differ from the
                                    // typed target.
                                    mPendingQuantityIssuing = null;
                                    OnPropertyChanged(nameof(QuantityIssuing));
                                });
                        });
                }
            }
        }

        /// <summary>
        /// A copy whose adjustment is at or below its issued quantity adds 0 here, since that side
        /// is counted by QuantityReturningGetter.
        /// </summary>
        private decimal QuantityIssuingGetter() => Tools.Sum(t => Math.Max(0, t.AdjustedIssuedQuantity - (t.IssuedTool?.IssuedTool.Quantity ?? 0)));

        /// <summary>
        /// Null when no issuing change is in progress.
        /// </summary>
        private decimal? mPendingQuantityIssuing;

        /// <summary>
        /// Set by Issue after each unit so the issuing field takes focus.
        /// </summary>
        public bool IsIssuingQuantityFocused
        {
            get => mIsIssuingQuantityFocused;
            set
            {
                if (mIsIssuingQuantityFocused != value)
                {
                    mIsIssuingQuantityFocused = value;
                    OnPropertyChanged(nameof(IsIssuingQuantityFocused));
                }
            }
        }
        private bool mIsIssuingQuantityFocused;

        /// <summary>
        /// Mirror of QuantityIssuing for returns: the returned count is how far
        /// AdjustedIssuedQuantity sits below each copy's issued quantity.
        /// </summary>
        public decimal QuantityReturning
        {
            get => mPendingQuantityReturning ?? QuantityReturningGetter();
            set
            {
                if (QuantityReturning != value)
                {
                    if (value < 0)
                        value = 0;
                    var quantityReturning = QuantityReturning;
                    mPendingQuantityReturning = value;
                    ThreadHelper.LaunchOnUIThreadWithDisplayHandlerAsync(ConditionLocations.SCT_RADIO_QUANTITY_RETURNING, mInfo,
                        () =>
                        {
                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SCT_RADIO_QUANTITY_RETURNING, mInfo,
                                () =>
                                {
                                    if (value > quantityReturning)
                                    {
                                        // The upper bound is everything issued across the copies;
                                        // a larger target plays a sound and is cut to that bound,
                                        // so going from 1 toward 5 with 3 issued calls Return
                                        // twice.
                                        var totalReturn = Tools.Sum(t => t.IssuedTool?.IssuedTool.Quantity ?? 0);
                                        if (value > totalReturn)
                                            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.QuantityExceeds));

                                        var change = Math.Min(value, totalReturn) - quantityReturning;
                                        for (var i = 0; i < change; i++)
                                            if (!Return(mResponsibleEmployee))
                                                break;
                                    }
                                    else
                                    {
                                        while (quantityReturning > value)
                                        {
                                            var lastDisplay = Tools.LastOrDefault(x => x.CanCancelReturn());
                                            if (lastDisplay == null)
                                                break;
                                            // The value passed is the copy's adjustment plus the
                                            // excess, capped at its issued quantity: issued 4,
                                            // adjustment 1, total 3, target 1 gives min(1 + 2, 4)
                                            // = 3.
                                            var change = Math.Min(lastDisplay.AdjustedIssuedQuantity + (quantityReturning - value),
                                                lastDisplay.IssuedTool?.IssuedTool?.Quantity ?? 0);
                                            lastDisplay?.ReturnCancel(change);
                                            quantityReturning = QuantityReturningGetter();
                                        }
                                    }
                                    mPendingQuantityReturning = null;
                                    OnPropertyChanged(nameof(QuantityReturning));
                                });
                        });
                }
            }
        }
        /// <summary>
        /// A copy with no IssuedTool counts as issued 0, so it adds nothing while its adjustment is
        /// non-negative.
        /// </summary>
        private decimal QuantityReturningGetter() => Tools.Sum(t => Math.Max(0, (t.IssuedTool?.IssuedTool.Quantity ?? 0) - t.AdjustedIssuedQuantity));
        /// <summary>
        /// Null when no returning change is in progress.
        /// </summary>
        private decimal? mPendingQuantityReturning;

        public bool IsReturningQuantityFocused
        {
            get => mIsReturningQuantityFocused;
            set
            {
                if (mIsReturningQuantityFocused != value)
                {
                    mIsReturningQuantityFocused = value;
                    OnPropertyChanged(nameof(IsReturningQuantityFocused));
                }
            }
        }
        private bool mIsReturningQuantityFocused;

        /// <summary>
        /// Wraps a single copy in a one-element list.
        /// </summary>
        public SessionToolDisplay(ToolDisplay tool, WcfEmployee responsibleEmployee, IDisplayManagerInfo info, ToolDisplayCache toolDisplayCache,
            Action<ToolDisplay> toolChangedCallback = null)
            : this(tool.MasterTool, tool.IssueUnit, tool.IsManagedOutOfBox, new List<ToolDisplay> {tool}, responsibleEmployee, info, 
                toolDisplayCache, toolChangedCallback) {}

        /// <summary>
        /// Shared tool data comes from the first copy; an empty list makes First throw.
        /// </summary>
        public SessionToolDisplay(List<ToolDisplay> tools, WcfEmployee responsibleEmployee, IDisplayManagerInfo info, 
            ToolDisplayCache toolDisplayCache, Action<ToolDisplay> toolChangedCallback = null)
            : this(tools.First().MasterTool, tools.First().IssueUnit, tools.First().IsManagedOutOfBox, tools, 
                responsibleEmployee, info, toolDisplayCache, toolChangedCallback) {}

        private SessionToolDisplay(WcfMasterTool masterTool, WcfUnit issueUnit, bool isManagedOutOfBox, List<ToolDisplay> tools,
            WcfEmployee responsibleEmployee, IDisplayManagerInfo info, ToolDisplayCache toolDisplayCache, Action<ToolDisplay> toolChangedCallback = null)
            : base(toolDisplayCache.PrimaryStringFormat, toolDisplayCache.DetailsStringFormat)
        {
            mResponsibleEmployee = responsibleEmployee;
            mInfo = info;
            mToolChangedCallback = toolChangedCallback;

            MasterTool = masterTool;
            IssueUnit = issueUnit;
            IsManagedOutOfBox = isManagedOutOfBox;
            foreach (var tool in tools)
            {
                // Removing the key before adding replaces any callback registered under the same
                // name, so each copy holds one SessionToolDisplay handler, pointing at this
                // instance.
                tool.ChangedCallbacks.Remove(nameof(SessionToolDisplay));
                tool.ChangedCallbacks.Add(nameof(SessionToolDisplay), ToolChanged);
            }

            // Tools is an observable collection, so it is created through the UI-thread helper;
            // ToolInfo and RefreshConditions below then read it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Tools = new ObservableCollectionRange<ToolDisplay>(tools);
            });
            ToolInfo = Tools.FirstOrDefault()?.ToolInfo;
            RefreshConditions();
        }

        public ObservableCollectionRange<ToolDisplay> Tools { get; private set; }
        
        public void AddTool(ToolDisplay tool)
        {
            // Dropping any copy with the same Id first keeps Ids unique in Tools; refresh is
            // skipped there because it runs once after the add.
            RemoveToolId(tool.Id, false);

            tool.ChangedCallbacks.Remove(nameof(SessionToolDisplay));
            tool.ChangedCallbacks.Add(nameof(SessionToolDisplay), ToolChanged);
            Tools.Add(tool);
            RefreshConditions();
        }

        public void RemoveToolId(int toolId, bool refresh = true)
        {
            var toRemove = Tools.FirstOrDefault(t => t.Id == toolId);
            if (toRemove != null)
            {
                Tools.Remove(toRemove);
                // ToolInfo follows the new first copy and becomes null when the group is empty.
                ToolInfo = Tools.FirstOrDefault()?.ToolInfo;
                if (refresh)
                    RefreshConditions();
            }
        }

        /// <summary>
        /// Handler registered on each copy: aggregates are recomputed before the outer callback
        /// sees the change.
        /// </summary>
        private void ToolChanged(ToolDisplay tool)
        {
            RefreshConditions();
            mToolChangedCallback?.Invoke(tool);
        }

        public bool Issue(WcfEmployee employee)
        {
            // Only copies with stock are candidates; when there are none, or when
            // SetNeedsUniqueResolution reports the choice between them matters, nothing is issued.
            var toolsAvailable = Tools.Where(t => t.QuantityAvailable > 0).ToList();
            if (toolsAvailable.Count == 0 || ToolDisplay.SetNeedsUniqueResolution(toolsAvailable))
            {
                // The sound marks an ambiguous choice, so it is skipped when nothing is available.
                if (toolsAvailable.Count > 1)
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.CheckedOutAnother));
                return false;
            }

            // One unit goes to the first candidate; the quantity setter calls this repeatedly and
            // stops at the first false.
            toolsAvailable.First().IssueOne(employee, mInfo.EventInfo, null);
            IsIssuingQuantityFocused = true;
            return true;
        }

        public bool Return(WcfEmployee employee)
        {
            // When only one copy can be returned, it is used whoever holds it; otherwise copies
            // issued to this employee are preferred.
            var toolsIssued = Tools.Where(x => x.CanReturn()).ToList();
            if (toolsIssued.Count == 1)
            {
                // Lowering AdjustedIssuedQuantity by one raises QuantityReturningGetter by one for
                // that copy.
                toolsIssued.First().AdjustedIssuedQuantity -= 1;
                IsReturningQuantityFocused = true;
                return true;
            }

            var forThisEmployee = toolsIssued.Where(it => it.IssuedTool.IssuedTool.EmployeeId == employee.Id).ToList();
            if (forThisEmployee.Count > 0 && !ToolDisplay.SetNeedsUniqueResolution(forThisEmployee))
            {
                forThisEmployee.First().AdjustedIssuedQuantity -= 1;
                IsReturningQuantityFocused = true;
                return true;
            }
            
            // A single returnable copy was handled above, so the sound here only plays when
            // several copies could have been returned.
            if ((toolsIssued).Count() > 1)
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.CheckedOutAnother));
            return false;
        }

        public override bool IsIssuedForEmployee(int? employeeId)
        {
            return Tools.Any(t => t.IsIssuedForEmployee(employeeId));
        }

        /// <summary>
        /// Group flags are ORs over the copies and QuantityAvailable is their sum; the two session
        /// quantities are computed on read, so they are only re-announced.
        /// </summary>
        private void RefreshConditions()
        {
            IsIssued = Tools.Any(t => t.IsIssued);
            IsChanged = Tools.Any(t => t.IsChanged);
            QuantityAvailable = Tools.Sum(t => t.QuantityAvailable);
            OnPropertyChanged(nameof(QuantityIssuing));
            OnPropertyChanged(nameof(QuantityReturning));

            IsStatusAlerted = Tools.Any(t => t.IsStatusAlerted);
            IsIssuedNonReturnable = Tools.Any(t => t.IsIssuedNonReturnable);
            IsIssuedReturnable = Tools.Any(t => t.IsIssuedReturnable);

            IsMaintenanceAlerted = Tools.Any(t => t.IsMaintenanceAlerted);
            // An alert takes precedence: the warning flag is only set when no copy is alerted.
            IsMaintenanceWarned = !IsMaintenanceAlerted && Tools.Any(t => t.IsMaintenanceWarned);
        }

        /// <summary>
        /// A group shows no user-defined field titles.
        /// </summary>
        public override string UserDefinedFieldTitle01 => null;
        public override string UserDefinedFieldTitle02 => null;
        /// <summary>
        /// Always a fresh empty collection, and the setter discards what it is given, so a group
        /// shows no statuses.
        /// </summary>
        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection
        {
            get => new ReadOnlyObservableCollection<ToolStatusDisplay>(new ObservableCollectionRange<ToolStatusDisplay>());
            protected set { }
        }
    }
}
