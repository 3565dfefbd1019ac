/*
 * Serves as the screen model for one tool. It tracks an issue or return in progress as an adjusted
 * quantity, compared against the quantity stored on the issued-tool record. It also keeps the
 * tool's statuses and maintenances in observable collections and derives flags from them, such as
 * IsIssued, IsChanged and the alert states. Quantity edits run through AdjustedIssuedQuantitySet
 * into IssuedChange and IssuedRefresh, which recompute availability, the past-due status and the
 * change flag, while ToolStatusChange and MaintenanceChange recompute the status-derived flags.
 * WcfUpdate then packs the changed tool info, the issue delta, changed statuses and maintenances,
 * queued extra event logs and a new pocket id into one update object. Sound, message, verification
 * and changed callbacks let the host screen react without this class knowing about it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using ToolControlOperations.EventLog.Events.Device;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// Dispose detaches the property-change handler placed on ToolInfo in the constructor and
    /// disposes every maintenance display, so each instance should be disposed when its screen
    /// drops it.
    /// </summary>
    public class ToolDisplay : AbstractToolDisplay, IScreenObject, I_IdObject, IDisposable, IHotLinkListProvider, ILoggable
    {
        /// <summary>
        /// Shared cache supplying the format strings, user field titles, status types and the
        /// past-due delay in minutes read by IssuedRefresh.
        /// </summary>
        private readonly ToolDisplayCache mInfoCache;
        /// <summary>
        /// Set by the ToolInfo property-change handler. The ToolInfoIsChanged getter also treats an
        /// ID of -1 as changed, so an unsaved tool always reports changed info.
        /// </summary>
        private bool mToolInfoIsChanged;
        /// <summary>
        /// Mutable backing lists behind the read-only collections exposed to the screen. Only this
        /// class adds or removes items, including on another instance inside SwapStatus.
        /// </summary>
        private ObservableCollectionRange<ToolStatusDisplay> mToolStatusesSource;
        private ObservableCollectionRange<ToolMaintenanceDisplay> mToolMaintenancesSource;

        /// <summary>
        /// Null when the tool has no stored issue and no issue in progress. IssuedRefresh drops it
        /// straight through the field once nothing is issued or pending, and raises the IssuedTool
        /// notification afterwards.
        /// </summary>
        private IssuedToolDisplay mIssuedTool;
        public IssuedToolDisplay IssuedTool
        {
            get { return mIssuedTool; }
            private set
            {
                mIssuedTool = value;
                OnPropertyChanged("IssuedTool");
            }
        }


        /// <summary>
        /// Chooses whether the issued description leads with the home location name or with the
        /// employee the tool is issued to.
        /// </summary>
        public bool UseHomeLocationInIssuedDescription { get; set; }

        /// <summary>
        /// Built lazily and cached. IssuedRefresh resets the cache to null, so the text is rebuilt
        /// after every quantity or issue change.
        /// </summary>
        public override string IssuedToolDescriptionString
        {
            get
            {
                if (mIssuedToolDescriptionString == null)
                {
                    //add description of checkout
                    var DescriptionList = new List<string>();

                    // IsIssued follows the adjusted quantity, so a record can exist while IsIssued
                    // is false, for example after a full pending return; in that case no checkout
                    // text is shown.
                    if (IsIssued && IssuedTool != null)
                    {
                        // Issue times are created with DateTime.UtcNow in IssueOne, so they are
                        // converted to local time only for display.
                        var localIssueTime = IssuedTool.IssuedTime.ToLocalTime();
                        if (UseHomeLocationInIssuedDescription)
                        {
                            DescriptionList.Add(
                                HomeLocation.DisplayName + " " +
                                localIssueTime.ToShortDateString() + " " +
                                localIssueTime.ToShortTimeString());
                        }
                        else
                        {
                            DescriptionList.Add(
                                String.Format("{0} {1} {2}", IssuedTool.Employee,
                                    localIssueTime.ToShortDateString(), localIssueTime.ToShortTimeString()));
                        }
                    }

                    //add process status
                    if (ToolProcessStatus != null)
                        DescriptionList.Add("" + ToolProcessStatus.StatusType.NameText);

                    // Parts are joined with a comma and a space, for example employee, short date
                    // and short time, then the process status name. With no parts the result is an
                    // empty string, which is non-null and therefore stays cached until the next
                    // reset.
                    mIssuedToolDescriptionString = string.Join(", ", DescriptionList);
                }
                return mIssuedToolDescriptionString;
            }
        }

        /// <summary>
        /// Only an issue already stored (quantity above zero) has its employee, time, location,
        /// generic location and work order edited; a new in-progress issue is left alone.
        /// IssuedToolIsChanged compares these edited values with the stored record, and
        /// IssuedRefresh then recomputes IsChanged and the description.
        /// </summary>
        public void IssuedToolUpdate(WcfEmployee newEmp, DateTime newIssuedTime, WcfLocation newLocation,
            WcfLocationGeneric newLocationGeneric, string newWorkOrder)
        {
            if (IssuedTool?.IssuedTool.Quantity > 0)
            {
                IssuedTool.Update(
                    newEmp, newIssuedTime, newLocation, newLocationGeneric, newWorkOrder);
                IssuedRefresh();
            }
        }

        #region issued quantity

        /// <summary>
        /// The quantity the user intends to have issued once this session is saved. It stays null
        /// until first read or set, and the getter seeds it from the stored issued quantity (or
        /// zero).
        /// </summary>
        private decimal? mAdjustedIssuedQuantity;

        public decimal AdjustedIssuedQuantity
        {
            get
            {
                if (!mAdjustedIssuedQuantity.HasValue)
                {
                    mAdjustedIssuedQuantity = IssuedTool?.IssuedTool.Quantity ?? 0;
                }
                return mAdjustedIssuedQuantity.Value;
            }
            set
            {
                AdjustedIssuedQuantitySet(value, false);
            }
        }

        /// <summary>
        /// Clamps a requested quantity and applies it. Negative requests become 0, and with no
        /// issue record the result is always 0. Non-decimal units are rounded with Math.Round's
        /// default to-even rule, so 2.5 becomes 2 and 3.5 becomes 4. A stored issue can only be
        /// lowered, never raised above its stored quantity. A new issue can grow only by the stock
        /// still available.
        /// </summary>
        private void AdjustedIssuedQuantitySet(decimal value, bool silentMode)
        {
            var newAdjustedIssuedQuantity = Math.Max(0, value);

            if (IssuedTool == null)
            {
                newAdjustedIssuedQuantity = 0;
            }
            
            else
            {
                if (IssueUnit == null || !IssueUnit.AllowDecimals)
                {
                    //non decimal tool, round to integer if present
                    if (newAdjustedIssuedQuantity % 1 != 0)
                        newAdjustedIssuedQuantity = (Int32)Math.Round(newAdjustedIssuedQuantity);
                }

                // Example of the stored-issue case: stored 3, request 5, so the result is
                // Math.Min(3, 5) = 3.
                if (IssuedTool.IssuedTool.Quantity != 0)
                {
                    newAdjustedIssuedQuantity = Math.Min(IssuedTool.IssuedTool.Quantity, newAdjustedIssuedQuantity);
                }
                //user is trying to issue more of multiple unissued tools
                else if (QuantityAvailable < (newAdjustedIssuedQuantity - mAdjustedIssuedQuantity))
                {
                    // Example: current 1, QuantityAvailable 2, request 5. Since 2 < 4 the result
                    // becomes 1 + 2 = 3. While mAdjustedIssuedQuantity is still null the lifted
                    // subtraction yields null and the comparison is false, so this line only runs
                    // with a value present.
                    newAdjustedIssuedQuantity = mAdjustedIssuedQuantity.Value + QuantityAvailable;
                }
            }

            // The first assignment always differs from a null field, so the first set always
            // raises notifications and refreshes.
            if (newAdjustedIssuedQuantity != mAdjustedIssuedQuantity)
            {
                // True only when the change crosses equality with the stored quantity. Example
                // with stored 2: going 2 to 1 gives false != true, which is true. Going 1 to 0
                // gives true != true, which is false, so IssuedChange skips the verification
                // callbacks but still refreshes.
                var doesQuantityChangeAffectIsChanged = (mAdjustedIssuedQuantity != (IssuedTool?.IssuedTool.Quantity ?? 0)) != (newAdjustedIssuedQuantity != (IssuedTool?.IssuedTool.Quantity ?? 0));

                mAdjustedIssuedQuantity = newAdjustedIssuedQuantity;
                OnPropertyChanged("AdjustedIssuedQuantity");
                // QuantityToReturn is derived from the adjusted quantity, so its binding is
                // refreshed alongside.
                OnPropertyChanged("QuantityToReturn");

                IssuedChange(doesQuantityChangeAffectIsChanged, silentMode);
            }
        }

        /// <summary>
        /// Goes through the public setter, so the clamping in AdjustedIssuedQuantitySet also caps
        /// this increment.
        /// </summary>
        public void QuantityIssuedUpExecute()
        {
            AdjustedIssuedQuantity++;
        }

        /// <summary>
        /// Raising is allowed for a new issue while stock remains, or to undo part of a pending
        /// return on a stored issue.
        /// </summary>
        public bool QuantityIssuedUpCanExecute()
        {
            if (IssuedTool == null)
                return false;
            return (QuantityAvailable > 0 && IssuedTool.IssuedTool.Quantity == 0) || AdjustedIssuedQuantity < IssuedTool.IssuedTool.Quantity;
        }

        public void QuantityIssuedDownExecute()
        {
            AdjustedIssuedQuantity--;
        }

        /// <summary>
        /// Lowering is allowed whenever anything is counted as issued. What a decrement means, a
        /// cancelled issue or a return, depends on the stored quantity.
        /// </summary>
        public bool QuantityIssuedDownCanExecute()
        {
            return AdjustedIssuedQuantity > 0;
        }

        /// <summary>
        /// The part of the adjusted quantity not yet stored. Example: stored 0 and adjusted 3 give
        /// 3; stored 3 and adjusted 1 give Math.Max(0, -2) = 0.
        /// </summary>
        public decimal QuantityToIssue =>
            Math.Max(0.0m, AdjustedIssuedQuantity - (IssuedTool?.IssuedTool.Quantity ?? 0));

        private decimal mQuantityToReturn;
        /// <summary>
        /// Has two meanings. For a stored issue it is stored minus adjusted, for example 5 - 2 = 3.
        /// For a new issue (stored 0) it is a separately held amount, capped by the adjusted
        /// quantity, so part of a fresh issue can be marked returned in the same session.
        /// </summary>
        public decimal QuantityToReturn
        {
            get
            {
                if (IssuedTool == null) return 0m;

                if (IssuedTool.IssuedTool.Quantity == 0)
                {
                    // The getter rewrites the field when the adjusted quantity has dropped below
                    // it, so the cap holds even without a fresh set.
                    if (mQuantityToReturn > AdjustedIssuedQuantity) mQuantityToReturn = AdjustedIssuedQuantity;
                    return mQuantityToReturn;
                }
                else
                {
                    return Math.Max(0.0m, IssuedTool.IssuedTool.Quantity - AdjustedIssuedQuantity);
                }
            }
            set
            {
                if (IssuedTool == null) return;

                if (IssuedTool.IssuedTool.Quantity == 0)
                {
                    // When the stored quantity is 0, QuantityToIssue equals the adjusted quantity,
                    // so the new value ends up between 0 and the amount being issued.
                    mQuantityToReturn = Math.Max(0.0m, Math.Min(QuantityToIssue, value));
                    OnPropertyChanged("QuantityToReturn");
                }
                else
                {
                    // For a stored issue, returning is expressed as lowering the adjusted
                    // quantity. Example: stored 5 and return 2 give adjusted 3; return 7 gives
                    // Math.Max(0, -2) = 0.
                    AdjustedIssuedQuantity = Math.Max(0.0m, IssuedTool.IssuedTool.Quantity - value);
                }
            }
        }

        /// <summary>
        /// Subtracts the larger of the adjusted and stored quantities. A pending issue therefore
        /// reserves stock at once, while a pending return frees stock only after it is saved.
        /// Example: quantity 10, stored 0, adjusted 4 gives 6; quantity 10, stored 3, adjusted 1
        /// gives 7.
        /// </summary>
        protected virtual decimal CalculateQuantityAvailable()
        {
            return ToolInfo.Quantity - (IssuedTool == null
                ? 0
                : Math.Max(AdjustedIssuedQuantity, IssuedTool.IssuedTool.Quantity));
        }

        #endregion

        #region issued state

        /// <summary>
        /// The verification flags are added before the availability check, so they are recorded
        /// even when nothing can be issued. A null preVerifiedIssue leaves VerificationInfo
        /// unchanged.
        /// </summary>
        public void IssueOne(WcfEmployee emp, EventLogInfo eventLogInfo, bool? preVerifiedIssue = null)
        {
            if (preVerifiedIssue == true)
                VerificationInfo |= VerificationStatusInfo.IssueVerified;
            else if (preVerifiedIssue == false)
                VerificationInfo |= VerificationStatusInfo.BeingIssued;

            // Nothing is issued when no stock is free, and in that case the sound prompts below
            // are skipped as well.
            if (QuantityAvailable == 0)
                return;
            // A new record starts with stored quantity 0 and the current UTC time. GetIssuedUpdate
            // later replaces that time with the transaction log time.
            if (IssuedTool == null)
            {
                //build data transfer object
                var wcfTool = new WcfIssuedTool
                {
                    IssuedTime = DateTime.UtcNow,
                    IssueBehavior = MasterTool.IssueBehavior,
                    ToolId = ToolInfo.ID,
                    LoggingToolId = ToolInfo.ID,
                    EmployeeId = emp.Id,
                    LocationId = eventLogInfo?.WorkLocation?.Id,
                    GenericId = eventLogInfo?.LocationGeneric?.Id,
                    WorkOrder = eventLogInfo?.WorkOrder
                };
                IssuedTool = new IssuedToolDisplay(wcfTool, emp, eventLogInfo?.WorkLocation, eventLogInfo?.LocationGeneric);
            }

            // Decimal units are not incremented; the user is prompted to enter the amount instead.
            // Otherwise the increment runs through the setter, which reaches IssuedRefresh only
            // when the clamped value actually changes.
            if ((IssueUnit?.AllowDecimals ?? false) || !QuantityIssuedUpCanExecute())
                IssuedRefresh(); //no up command will run to refresh automatically
            else
                QuantityIssuedUpExecute(); //refresh is automatic

            //load condition check after issuing
            IssueConditionCheck();
        }

        /// <summary>
        /// Plays prompts through SoundCallback and does nothing when the callback is null. The
        /// lists are copied with ToList before invoking, so a callback that changes statuses or
        /// maintenances does not disturb the loop.
        /// </summary>
        private void IssueConditionCheck()
        {
            if (IssueUnit?.AllowDecimals ?? false)
                SoundCallback?.Invoke(SoundFiles.EnterDecimalAmountToIssue, null);

            if (IsMaintenanceAlerted)
                foreach (var toolMaintenanceDisplay in ToolMaintenances.Where(m => m.IsMaintenanceAlerted).ToList())
                    SoundCallback?.Invoke(SoundFiles.VerifyToolMaintenance, toolMaintenanceDisplay.MaintenanceType);

            if (IsStatusAlerted)
                foreach (var toolStatusDisplay in ToolStatusesCollection.Where(s => s.IsAudioWarned).ToList())
                    SoundCallback?.Invoke(SoundFiles.VerifyToolStatus, toolStatusDisplay.StatusType.NameText + "");
        }

        /// <summary>
        /// Applies only to a new issue (stored quantity 0), and only lowers the adjusted quantity.
        /// The default of 0 cancels the whole pending issue, after which IssuedRefresh discards the
        /// empty record.
        /// </summary>
        public void IssueCancel(decimal newAdjustedIssuedQuantity = 0m)
        {
            if (IssuedTool?.IssuedTool.Quantity == 0 && newAdjustedIssuedQuantity < AdjustedIssuedQuantity)
                AdjustedIssuedQuantity = newAdjustedIssuedQuantity;
        }

        /// <summary>
        /// PreexistingIssue excludes issues already stored; those are undone through Return
        /// instead.
        /// </summary>
        public bool CanCancelIssue()
        {
            return IssuedTool != null && IsIssued && !PreexistingIssue;
        }

        /// <summary>
        /// Uses the private setter so silentMode reaches IssuedChange and ReturnConditionCheck and
        /// can suppress the sound prompts.
        /// </summary>
        public void ReturnAll(bool silentMode)
        {
            if (CanReturn())
                AdjustedIssuedQuantitySet(0m, silentMode);
        }

        /// <summary>
        /// Mirrors IssueOne for returns: the flags are added first, then the adjusted quantity
        /// drops by one if a return is allowed.
        /// </summary>
        public void Return(bool? preVerifiedReturn = null)
        {
            if (preVerifiedReturn == true)
                VerificationInfo |= VerificationStatusInfo.ReturnVerified;
            else if (preVerifiedReturn == false)
                VerificationInfo |= VerificationStatusInfo.BeingReturned;

            if (CanReturn())
                AdjustedIssuedQuantity--;
        }

        /// <summary>
        /// A return needs a stored issue with a positive adjusted quantity. Lowering a new
        /// in-progress issue goes through IssueCancel or QuantityIssuedDownExecute instead.
        /// </summary>
        public bool CanReturn()
        {
            return (IssuedTool != null) && (IssuedTool.IssuedTool.Quantity > 0) && (AdjustedIssuedQuantity > 0);
        }
        
        /// <summary>
        /// Plays the return-to-kit prompt for kit members unless silentMode is set. Derived devices
        /// can override this to add their own checks.
        /// </summary>
        protected virtual void ReturnConditionCheck(bool silentMode)
        {
            if (!silentMode)
            {
                if (ToolInfo.ParentToolID.HasValue)
                    SoundCallback?.Invoke(SoundFiles.ReturnToKit, null);
            }
        }

        /// <summary>
        /// Sets the adjusted quantity directly, defaulting to 1. The setter caps the value at the
        /// stored quantity, so passing the stored quantity restores the full issue.
        /// </summary>
        public void ReturnCancel(decimal newAdjustedIssuedQuantity = 1m)
        {
            AdjustedIssuedQuantity = newAdjustedIssuedQuantity;
        }

        /// <summary>
        /// The lifted comparison is false when there is no issue record, so cancelling a return
        /// then reports false.
        /// </summary>
        public bool CanCancelReturn()
        {
            return AdjustedIssuedQuantity < IssuedTool?.IssuedTool?.Quantity;
        }

        /// <summary>
        /// Compares the values edited on the display (employee, locations, work order, time) with
        /// the stored record. GetIssuedUpdate copies the edited values back into the record when
        /// the update is built.
        /// </summary>
        public bool IssuedToolIsChanged
        {
            get
            {
                return IssuedTool != null &&
                       (IssuedToolQuantityIsChanged ||
                       (IssuedTool.IssuedTool.EmployeeId != IssuedTool.Employee.Id) ||
                       (IssuedTool.IssuedTool.LocationId != IssuedTool.Location?.Id) ||
                       (IssuedTool.IssuedTool.GenericId != IssuedTool.LocationGeneric?.Id) ||
                       (IssuedTool.IssuedTool.WorkOrder != IssuedTool.WorkOrder) ||
                       IsIssuedTimeDifferent());
            }
        }

        public bool IssuedToolQuantityIsChanged =>
            AdjustedIssuedQuantity != (IssuedTool?.IssuedTool?.Quantity ?? 0);

        /// <summary>
        /// Ticks are 100-nanosecond units and TicksPerSecond is 10,000,000, so differences up to
        /// one second count as equal. Callers check IssuedTool for null before this runs.
        /// </summary>
        private bool IsIssuedTimeDifferent()
        {
            return Math.Abs(IssuedTool.IssuedTool.IssuedTime.Ticks - IssuedTool.IssuedTime.Ticks) > TimeSpan.TicksPerSecond;//allow 1 second granularity;
        }

        /// <summary>
        /// Checks the employee on the stored record, not one edited on the display. A null
        /// employeeId matches any employee.
        /// </summary>
        public override bool IsIssuedForEmployee(int? employeeId = null)
        {
            if (IsIssued)
            {
                if (employeeId != null)
                    return IssuedTool.IssuedTool.EmployeeId == employeeId;
                else
                    return true;
            }
            return false;
        }

        public bool PreexistingIssue => IssuedTool?.IssuedTool.Quantity > 0;

        /// <summary>
        /// isIssuedChanged comes from the crossing test in AdjustedIssuedQuantitySet. The callback
        /// gets true for a pending issue and false for a pending return; both can fire when a new
        /// issue is partly returned. It gets null when the tool is back at its stored state.
        /// IssuedRefresh runs in every case.
        /// </summary>
        public void IssuedChange(bool isIssuedChanged, bool silentMode)
        {
            if (isIssuedChanged)
                if (IssuedToolIsChanged)
                {
                    if (QuantityToIssue > 0)
                        IssuedStateChange_VerificationUpdate?.Invoke(this, true, silentMode);

                    if (QuantityToReturn > 0)
                    {
                        //need to update verification state as well as issued
                        IssuedStateChange_VerificationUpdate?.Invoke(this, false, silentMode);
                        // Kit-return prompts are raised only when something is actually being
                        // returned.
                        ReturnConditionCheck(silentMode);
                    }

                    if (!silentMode && IsInProcess)
                        SoundCallback?.Invoke(SoundFiles.CompleteRemainingTasks, null);
                }
                else IssuedStateChange_VerificationUpdate?.Invoke(this, null, silentMode);

            IssuedRefresh();
        }

        /// <summary>
        /// The order matters: availability is recalculated first, then an empty new record is
        /// discarded, then statuses that block while present are cleared, then the issued flags,
        /// IsChanged and the description are refreshed, and the past-due status is evaluated last.
        /// </summary>
        private void IssuedRefresh()
        {
            QuantityAvailable = CalculateQuantityAvailable();

            // A new record with nothing counted is dropped, so the next IssueOne builds a fresh
            // one with a current time.
            if (IssuedTool?.IssuedTool.Quantity == 0 &&
                AdjustedIssuedQuantity == 0)
                mIssuedTool = null;

            //if issued to avoid statuses getting stuck
            if (AdjustedIssuedQuantity == 0)
            {
                //clear preventSet statuses that are present
                var statusesToClear = ToolStatusesCollection
                    .Where(ts => ts.StatusType.BlockSetPresent && ts.IsActive && ts.IsChanged)
                    .ToList();
                // Only statuses changed in this session are cleared, so a status that blocks while
                // present cannot stay set on a tool whose issue was cancelled.
                if (statusesToClear.Count > 0)
                {
                    // Names are captured before clearing so the message can still list them.
                    var statusNames = statusesToClear.Select(fs => "" + fs.StatusType.NameText).ToList();
                    statusesToClear.ForEach(fs => fs.ClearCommand.Execute(null));

                    var message = GUIStrings.StatusClearedByIssueCancel + "\n" + DisplayName + "\n" +
                                  string.Join("\n", statusNames.Select(sn => "\t" + sn)) +
                                  "\n(" + GUIStrings.PreventSetWhenPresent + ")";
                    MessageDisplayCallback?.Invoke(message);
                }
            }

            // Consumable tools count as issued but not returnable; every other issue behaviour is
            // returnable.
            IsIssued = AdjustedIssuedQuantity > 0;
            IsIssuedReturnable = IsIssued && (MasterTool.IssueBehavior != IssueBehavior.Consumable);
            IsIssuedNonReturnable = IsIssued && (MasterTool.IssueBehavior == IssueBehavior.Consumable);
            
            RefreshIsChanged();
            mIssuedToolDescriptionString = null; OnPropertyChanged("IssuedToolDescriptionString");
            OnPropertyChanged("IssuedTool");

            // A delay of 0 minutes disables the past-due check and clears any such status. Example
            // with a delay of 60: an issue made 90 minutes ago has an IssuedTime earlier than now
            // minus 60 minutes, so the status is activated or reactivated.
            var issuedDelayMinutes = mInfoCache.IssuedToolsPastDueTimeMinutes;
            var missingToolStatus = GetToolStatusDisplay(ToolStatuses.IssuedPastDue);
            if (issuedDelayMinutes != 0)
            {
                var currentTime = DateTime.UtcNow - TimeSpan.FromMinutes(issuedDelayMinutes);
                //check issued tools by issued date to set missing/missed status
                if (IsIssued && IssuedTool?.IssuedTime < currentTime)
                {
                    //tool is issued and past current time - issued delay time, set status if not set
                    if (missingToolStatus == null)
                        ActivateStatus(ToolStatuses.IssuedPastDue);
                    else
                        missingToolStatus.Reactivate();
                }
                //otherwise, return or quantity adjust up could make the missing status unnecessary
                else missingToolStatus?.Clear();
            }
            else missingToolStatus?.Clear();
        }

        /// <summary>
        /// Copies the edited employee, locations and work order back into the stored record, which
        /// changes that record in place. It then builds the update carrying the pending issue and
        /// return quantities. Example: stored 3 and adjusted 1 give QuantityToIssue 0 and
        /// QuantityToReturn 2.
        /// </summary>
        private WcfIssuedToolUpdate GetIssuedUpdate(DateTime logTime)
        {
            if (IssuedTool == null) return null;

            IssuedTool.IssuedTool.EmployeeId = IssuedTool.Employee.Id;
            IssuedTool.IssuedTool.LocationId = IssuedTool.Location?.Id;
            IssuedTool.IssuedTool.GenericId = IssuedTool.LocationGeneric?.Id;
            IssuedTool.IssuedTool.WorkOrder = IssuedTool.WorkOrder;

            //if issued, preserves the original time, if new issue, updates the issue date to the time of the transaction update
            if (IssuedTool.IssuedTool.Quantity == 0)
            {
                // A new issue is stamped with the transaction log time. A stored issue keeps its
                // time unless it was edited by more than one second.
                IssuedTool.IssuedTool.IssuedTime = logTime;
            }
            else if (IsIssuedTimeDifferent())
            {
                IssuedTool.IssuedTool.IssuedTime = IssuedTool.IssuedTime;
            }

            return new WcfIssuedToolUpdate(IssuedTool.IssuedTool, IssuedTool.Employee.Id, QuantityToIssue,
                QuantityToReturn);
        }
        #endregion

        #region AbstractTool

        public override string UserDefinedFieldTitle01 => mInfoCache.UserDefinedFieldTitle01;

        public override string UserDefinedFieldTitle02 => mInfoCache.UserDefinedFieldTitle02;

        /// <summary>
        /// Cached and reset by ToolStatusChange; it holds one line per active status.
        /// </summary>
        [ExcludeFromMatchTest]
        public override string StatusDescriptionString
        {
            get
            {
                if (mStatusDescriptionString == null)
                {
                    mStatusDescriptionString = string.Join(Environment.NewLine,
                        ToolStatusesCollection
                            .Where(ts => ts.IsActive)
                            .Select(ts => ts.GetStatusDescriptionString())
                        );
                }
                return mStatusDescriptionString;
            }
        }

        public StatusTypeSupportedDevices ToolType { get; }
        public string HomeLocationPath { get; }
        /// <summary>
        /// Takes the first segment before a slash, for example A/B/C gives A. It falls back to the
        /// home location name when there is no path.
        /// </summary>
        public string HomeLocationPathRoot => HomeLocationPath?.Split('/')[0] ?? HomeLocation.Name;
        /// <summary>
        /// True for a stored issue of a tool whose issue behaviour is ReturnableConsumable.
        /// </summary>
        public bool IsPhantomTool => IssuedTool?.IssuedTool?.Quantity > 0 && MasterTool.IssueBehavior == IssueBehavior.ReturnableConsumable;

        /// <summary>
        /// Any pending part makes the tool changed: tool info, the issue, a status or maintenance,
        /// a queued extra log, or a new pocket id. The field initializer of mExtraEventLogs runs
        /// before the constructor body, so the list exists when the constructor first calls this.
        /// </summary>
        protected virtual void RefreshIsChanged(bool otherIsChanged = false)
        {
            IsChanged = ToolInfoIsChanged ||
                        IssuedToolIsChanged ||
                        mToolStatusesSource.Any(s => s.IsChanged) ||
                        mToolMaintenancesSource.Any(m => m.IsChanged) ||
                        mExtraEventLogs.Count > 0 || mNewPocketId.HasValue
                        || otherIsChanged;

            ExecuteChangedCallbacks();
        }

        public void ExecuteChangedCallbacks()
        {
            // The values are copied with ToList first, so a callback can add or remove dictionary
            // entries while the others run.
            ChangedCallbacks.Values.ToList().ForEach(c => c(this));
        }

        /// <summary>
        /// child devices can override this to prevent the needsVerification status from being allowed/needed/set
        /// </summary>
        protected virtual bool CanHaveNeedsVerificationStatus => true;

        /// <summary>
        /// Builds the save payload. Changed statuses are collected first, then the
        /// NeedsVerification status is added, replaced or cleared to match VerificationInfo.
        /// Calling this reduces VerificationInfo to its verified bits and may rewrite the issue
        /// record through GetIssuedUpdate.
        /// </summary>
        public virtual WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            //add any new or changed tool statuses
            var toolStatuses = ToolStatusesCollection.Where(s => s.IsChanged).Select(s => s.WcfUpdate).ToList();

            var verificationNeededStatusDisplay = GetToolStatusDisplay(ToolStatuses.NeedsVerification);
            //update needsVerification status if in need of reverification
            if (VerificationInfo.IsVerificationNeeded())
            {
                //build desired status value
                var value = (int)VerificationInfo &
                            ((int)VerificationStatusInfo.ReturnVerified | (int)VerificationStatusInfo.IssueVerified);
                VerificationInfo = (VerificationStatusInfo)value;

                if (CanHaveNeedsVerificationStatus)
                {
                    //update, or create, needsVerification status for tool
                    if (verificationNeededStatusDisplay?.ToolStatus.Info == value &&
                        verificationNeededStatusDisplay.ToolStatus.EmployeeID != null) {/*do nothing*/}
                    else
                    {
                        var toolStatus = new WcfToolStatus
                        {
                            DateApplied = verificationNeededStatusDisplay?.ToolStatus.DateApplied ?? logTime,
                            EmployeeID = responsibleEmployee?.Id,
                            Info = value,
                            StatusID = (int)ToolStatuses.NeedsVerification,
                            ToolID = Id
                        };

                        //remove any changes from the list that might already exist
                        toolStatuses.RemoveAll(ts => ts.ToolStatus.StatusID == (int) ToolStatuses.NeedsVerification);
                        toolStatuses.Add(new WcfToolStatusUpdate(toolStatus, responsibleEmployee?.Id));
                    }
                }
            }
            //remove if not needed and was present already
            else if (verificationNeededStatusDisplay?.IsActive == true)
            {
                // Only a status changed during this session is cleared; an active one loaded from
                // storage stays as it is.
                if (verificationNeededStatusDisplay.IsChanged)
                    verificationNeededStatusDisplay.Clear();
            }


            // Tool info and the issue update are included only when changed, and GetIssuedUpdate
            // is called only in that case.
            var update = new WcfToolChangeUpdate(ToolInfo.ID,
                ToolInfoIsChanged ? ToolInfo : null,
                IssuedToolIsChanged ? GetIssuedUpdate(logTime) : null,
                toolStatuses.ToArray(),
                ToolMaintenances.Where(m => m.IsChanged).Select(m => m.ToolMaintenance).ToArray(),
                null,
                mExtraEventLogs.ToArray(),
                null,
                mNewPocketId);

            // Every status change in the update, including the verification status built above,
            // gets logTime as its applied date.
            update.ToolStatusChanges.ToList().ForEach(s => s.ToolStatus.DateApplied = logTime);
            return update;
        }

        /// <summary>
        /// Keyed so that each subscriber can replace or remove its own callback. RefreshIsChanged
        /// invokes them all after every refresh.
        /// </summary>
        public Dictionary<string, Action<ToolDisplay>> ChangedCallbacks { get; } =
            new Dictionary<string, Action<ToolDisplay>>();

        /// <summary>
        /// Queued logs count toward IsChanged and are sent in WcfUpdate; GetExtraEventLogs drains
        /// them.
        /// </summary>
        private readonly List<WcfEventLog> mExtraEventLogs = new List<WcfEventLog>();

        /// <summary>
        /// Derived device types build instances through this constructor. Statuses are set up
        /// before the verification state is read from them, and the refresh calls at the end run
        /// only after every field is assigned.
        /// </summary>
        protected ToolDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType,
            ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null,
            IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null,
            WcfPocket pocket = null, WcfCompartment compartment = null)
            : base(toolDisplayCache.PrimaryStringFormat,
                toolDisplayCache.DetailsStringFormat)
        {
            mInfoCache = toolDisplayCache;

            ToolInfo = tool;
            // Any property change on ToolInfo marks the tool info changed, which also refreshes
            // IsChanged.
            AddPropertyChangeHandler(ToolInfo, () => ToolInfoIsChanged = true);

            MasterTool = masterTool;
            IssueUnit = issueUnit;

            HomeLocation = homeLocation;
            HomeLocationPath = homeLocationPath;
            ToolType = toolType;

            // With both a kit parent and a pocket, the text is the parent, a slash, the localized
            // drawer abbreviation and the drawer number; otherwise it is the parent as given.
            KitParent = kitParent != null && pocket != null
                ? $"{kitParent} / {GUIStrings.DrawerAbbrev} {pocket.Drawer}"
                : kitParent;
            PocketInfo = pocket;
            CompartmentInfo = compartment;

            var toolStatusList = toolStatuses?.ToList() ?? new List<ToolStatusDisplay>(0);
            // Each status reports back through ToolStatusChange, which keeps the derived flags and
            // the description current.
            toolStatusList.ForEach(s => s.ToolStatusChange = ToolStatusChange);
            // The code after this reads ToolStatusesCollection, so it relies on the action having
            // completed by the time the helper returns.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mToolStatusesSource = new ObservableCollectionRange<ToolStatusDisplay>(toolStatusList);
                ToolStatusesCollection = new ReadOnlyObservableCollection<ToolStatusDisplay>(mToolStatusesSource);
            });

            //pick up the verification status from the tool status if present, or give the tool a new verificaiton status
            {
                // The stored NeedsVerification status keeps its flags in Info. Each verified flag
                // also sets the matching needed flag, so the tool is treated as still needing that
                // verification. With no such status the enum default is used.
                VerificationStatusInfo? verificationInfo = (VerificationStatusInfo?)GetToolStatusDisplay(ToolStatuses.NeedsVerification)
                    ?.ToolStatus.Info;

                //if reverification is needed, make sure to set the matching entry flags as well
                if (verificationInfo?.HasFlag(VerificationStatusInfo.IssueVerified) == true)
                    verificationInfo |= VerificationStatusInfo.IssueNeeded;
                if (verificationInfo?.HasFlag(VerificationStatusInfo.ReturnVerified) == true)
                    verificationInfo |= VerificationStatusInfo.ReturnNeeded;

                VerificationInfo = verificationInfo.GetValueOrDefault();
            }

            IssuedTool = issuedToolDisplay;

            var toolMaintenancesList = toolMaintenances?.ToList() ?? new List<ToolMaintenanceDisplay>(0);
            // Each maintenance reports back through MaintenanceChange, which keeps the alert flags
            // and the overdue and pending statuses current.
            toolMaintenancesList.ForEach(m => m.MaintenanceChange = MaintenanceChange);
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mToolMaintenancesSource = new ObservableCollectionRange<ToolMaintenanceDisplay>(toolMaintenancesList);
                ToolMaintenances = new ReadOnlyObservableCollection<ToolMaintenanceDisplay>(mToolMaintenancesSource);
            });

            IsInKit = ToolInfo.ParentToolID.HasValue;

            // Statuses are processed first, so IssuedRefresh can find an existing past-due status
            // and MaintenanceChange sees current status flags.
            ToolStatusChange(null);
            IssuedRefresh();
            MaintenanceChange();
        }

        public void Dispose()
        {
            RemovePropertyChangeHandler(ToolInfo);
            if (mToolMaintenancesSource != null)
                foreach (var toolMaintenanceDisplay in mToolMaintenancesSource)
                {
                    toolMaintenanceDisplay.Dispose();
                }
        }

        #region UniqueResolution
        /// <summary>
        /// True when this tool is interchangeable with the given tool. This tool's own
        /// maintenances, statuses, tag, color tag and customer id must be empty or allowed, and the
        /// master tool, home location, serial number and both user fields must match the other
        /// tool.
        /// </summary>
        private bool IsNotUnique(ToolDisplay tool)
        {
            // If there are any maintenances present, the tool is unique, uses less compute than legacy:
            if (ToolMaintenances.Count == 0
                // If there are any tool statuses present that are not locked with a pocket, the tool is unique:
                && !ToolStatusesCollection.Any(ts => !((ToolStatuses)ts.StatusType.Id).IsLockedWithPocket())
                // If the master tool does not match the other tool, the tool is unique:
                && ToolInfo.MasterToolID == tool.ToolInfo.MasterToolID
                // If the home location of the tool does not match the other tool, the tool is unique:
                && ToolInfo.HomeLocationID == tool.ToolInfo.HomeLocationID
                // If the tool has a tag, it is unique:
                && string.IsNullOrEmpty(ToolInfo.Tag)
                // If the tool has a color tag that is not null, it is unique:
                && !ToolInfo.ColorTag.HasValue
                // If the tool has a customer id that is not null or empty, it is unique:
                && string.IsNullOrEmpty(ToolInfo.CustomerID)
                // If the serial number of the tool does not match the other tool, the tool is unique, including string.Empty and null comparison:
                && string.Equals(ToolInfo.SerialNumber, tool.ToolInfo.SerialNumber)
                // If the user01 of the tool does not match the other tool, the tool is unique, including string.Empty and null comparison:
                && string.Equals(ToolInfo.User01, tool.ToolInfo.User01)
                // If the user02 of the tool does not match the other tool, the tool is unique, including string.Empty and null comparison:
                && string.Equals(ToolInfo.User02, tool.ToolInfo.User02))
                return true;

            // Otherwise, the tool is unique:
            return false;
        }
        /// <summary>
        /// Compares every tool, the first one included, with the first. Any difference means the
        /// set needs unique resolution. Example: three tools where only the second has a serial
        /// number gives true, and so does a first tool carrying a tag. Zero or one tool gives
        /// false.
        /// </summary>
        public static bool SetNeedsUniqueResolution(List<ToolDisplay> tools) 
        {
            if (tools.Count > 1)
            {
                var firstTool = tools.First();
                return tools.Any(t => !t.IsNotUnique(firstTool));
            }

            return false;
        }

        public bool IsNotUniqueLegacy()
        {
            // Without maintenances, the tool is not unique only when every status is one locked
            // with the pocket.
            if (ToolMaintenances.Count == 0)
            {
                return !ToolStatusesCollection.Any(ts => !((ToolStatuses) ts.StatusType.Id).IsLockedWithPocket());
            }
            return false;
        }

        /// <summary>
        /// Any identifying field, any maintenance, or any status other than InProcess makes the
        /// tool unique.
        /// </summary>
        public bool IsUniqueNew() => !string.IsNullOrEmpty(ToolInfo.SerialNumber)
                    || !string.IsNullOrEmpty(ToolInfo.CustomerID)
                    || !string.IsNullOrEmpty(ToolInfo.User01)
                    || !string.IsNullOrEmpty(ToolInfo.User02)
                    || ToolMaintenances.Count > 0
                    || ToolStatusesCollection.Any(st => st.StatusType.Id != (int)ToolStatuses.InProcess);
        #endregion

        public bool ToolInfoIsChanged
        {
            // An ID of -1 always counts as changed, whatever the stored flag says.
            get { return mToolInfoIsChanged || ToolInfo.ID == -1; }
            set
            {
                if (value != mToolInfoIsChanged)
                {
                    mToolInfoIsChanged = value;
                    OnPropertyChanged("ToolInfoIsChanged");
                }

                // Runs even when the value did not change, so a set always re-evaluates IsChanged
                // and the changed callbacks.
                RefreshIsChanged();
            }
        }

        public WcfLocation HomeLocation { get; set; }

        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; protected set; }

        public Action<string> MessageDisplayCallback { get; set; }

        /// <summary>
        /// Assigned by ToolStatusChange to the first status whose type is a process status.
        /// </summary>
        public ToolStatusDisplay ToolProcessStatus { get; set; }

        public bool IsInProcess => ToolProcessStatus?.IsActive ?? false;

        /// <summary>
        /// A prompt is pending while part of an in-process tool is being returned and no answer has
        /// been received yet.
        /// </summary>
        public bool IsCompleteProcessPromptPending => QuantityToReturn > 0 && !IsCompleteProcessPromptResponseReceived && IsInProcess;

        public bool IsCompleteProcessPromptResponseReceived { get; set; }

        /// <summary>
        /// Exchanges one status type between two tools. Each side's active status is copied to the
        /// other side with its date, employee, info and log reason. The source status is then
        /// cleared, or removed when a copy comes back in its place. Example: this tool active and
        /// the other tool without the status gives the other tool a new active copy while this one
        /// is cleared.
        /// </summary>
        public void SwapStatus(ToolDisplay otherTool, ToolStatuses statusType)
        {
            var thisStatus = GetToolStatusDisplay(statusType);
            var otherStatus = otherTool.GetToolStatusDisplay(statusType);

            bool thisWasChanged = false;
            bool otherWasChanged = false;

            ToolStatusDisplay newThisStatus = null;
            ToolStatusDisplay newOtherStatus = null;

            if (thisStatus != null)
            {
                if (thisStatus.IsActive)
                {
                    //add a new status on the other tool with the current status sudmitter and employee
                    newThisStatus = new ToolStatusDisplay(
                        new WcfToolStatus {
                        DateApplied = thisStatus.ToolStatus.DateApplied,
                        EmployeeID = thisStatus.ToolStatus.EmployeeID,
                        StatusID = (int) statusType,
                        ToolID = otherTool.Id,
                        Info = thisStatus.ToolStatus.Info },
                        thisStatus.StatusType, thisStatus.Employee, isActive: true, logReason: thisStatus.LogReason);
                    thisWasChanged = true;
                }

                // When the other tool's active status is about to be copied here, this entry is
                // removed so the incoming copy does not sit beside it.
                if (otherStatus?.IsActive == true)
                {
                    mToolStatusesSource.Remove(thisStatus);
                }
                else if (thisStatus.IsActive)
                    thisStatus.Clear();
            }

            if (otherStatus != null)
            {
                if (otherStatus.IsActive)
                {
                    //add a new status on this tool with the current status sudmitter and employee
                    newOtherStatus = new ToolStatusDisplay(
                        new WcfToolStatus {
                        DateApplied = otherStatus.ToolStatus.DateApplied,
                        EmployeeID = otherStatus.ToolStatus.EmployeeID,
                        StatusID = (int)statusType,
                        ToolID = Id,
                        Info = otherStatus.ToolStatus.Info
                    },
                        otherStatus.StatusType, otherStatus.Employee, isActive: true, logReason: otherStatus.LogReason);
                    otherWasChanged = true;
                }

                // Removed only when a copy of this tool's status will replace it; otherwise an
                // active one is just cleared.
                if (newThisStatus != null)
                {
                    otherTool.mToolStatusesSource.Remove(otherStatus);
                }
                else if (otherStatus.IsActive) otherStatus.Clear();
            }

            //all statuses were present on both tools, but not set on then other
            if (newOtherStatus != null)
            {
                thisWasChanged = true;
                mToolStatusesSource.Add(newOtherStatus);

            }
            if (newThisStatus != null)
            {
                otherWasChanged = true;
                otherTool.mToolStatusesSource.Add(newThisStatus);

            }


            // Each side refreshes its own derived flags only when it actually gained a status or
            // gave one up.
            if (thisWasChanged) ToolStatusChange(null);
            if (otherWasChanged) otherTool.ToolStatusChange(null);
        }

        public ToolStatusDisplay ActivateStatus(ToolStatuses statusType, WcfEmployee emp = null, int? info = null, StatusLogReasons reason = StatusLogReasons.Normal)
        {
            // Delegates to the collection helper with the cached status types and ToolStatusChange
            // as the change callback.
            return mToolStatusesSource.ActivateStatus(statusType, ToolInfo.ID, mInfoCache.StatusTypes, ToolStatusChange, emp, info, reason);
        }

        /// <summary>
        /// Called by status displays when they change, and with null for a plain refresh. A deleted
        /// status is removed from the list before the flags are recomputed from what remains.
        /// </summary>
        public void ToolStatusChange(ToolStatusDisplay toolStatus)
        {
            if (toolStatus?.IsDeleted == true)
                mToolStatusesSource.Remove(toolStatus);

            mStatusDescriptionString = null; OnPropertyChanged("StatusDescriptionString");

            //IsManagedOutOfBox handling from the base
            IsManagedOutOfBox = mToolStatusesSource.Any(s => s.IsManagedOutOfBox);
            // The managed-out-of-box state is derived from the statuses and pushed down to every
            // maintenance and status display.
            foreach (var display in ToolMaintenances)
                display.IsManagedOutOfBox = IsManagedOutOfBox;
            foreach (var display in ToolStatusesCollection)
                display.ToolIsManagedOutOfBox = IsManagedOutOfBox;

            IsStatusAlerted = mToolStatusesSource.Any(s => s.IsStatusAlerted);

            //set process status
            ToolProcessStatus = mToolStatusesSource.FirstOrDefault(ts => ((ToolStatuses) ts.ToolStatus.StatusID).IsToolProcessStatus());
            // Process flags follow the current process status type, or null when there is none.
            UpdateProcessStatusFlags(ToolProcessStatus?.StatusType);

            RefreshIsChanged();

            OnPropertyChanged("ToolStatusesCollection"); //refresh list to make sure it shows up on screen
            OnPropertyChanged("ToolProcessStatus");
        }

        public ToolStatusDisplay GetToolStatusDisplay(ToolStatuses statusType)
        {
            return ToolStatusesCollection.Get(statusType);
        }


        public ReadOnlyObservableCollection<ToolMaintenanceDisplay> ToolMaintenances { get; set; }

        /// <summary>
        /// An alert takes priority over a warning: IsMaintenanceWarned is false whenever any
        /// maintenance is alerted. Example: one alerted and one warned maintenance set
        /// MaintenanceOverdue and clear MaintenancePending.
        /// </summary>
        public void MaintenanceChange()
        {
            IsMaintenanceAlerted = mToolMaintenancesSource.Any(tm => tm.IsMaintenanceAlerted);
            IsMaintenanceWarned = !IsMaintenanceAlerted && mToolMaintenancesSource.Any(tm => tm.IsMaintenanceWarned);

            if (IsMaintenanceAlerted)
            {
                // Activated only when no active overdue status exists, which avoids duplicates on
                // repeated refreshes.
                if (!ToolStatusesCollection.Any(s => s.ToolStatus.StatusID == (int) ToolStatuses.MaintenanceOverdue && s.IsActive))
                    ActivateStatus(ToolStatuses.MaintenanceOverdue);
            }
            else
            {
                ToolStatusesCollection.Where(s => s.ToolStatus.StatusID == (int)ToolStatuses.MaintenanceOverdue)
                    .ToList()
                    .ForEach(s => s.Clear());
            }

            if (IsMaintenanceWarned)
            {
                if (!ToolStatusesCollection.Any(s => s.ToolStatus.StatusID == (int)ToolStatuses.MaintenancePending && s.IsActive))
                    ActivateStatus(ToolStatuses.MaintenancePending);
            }
            else
            {
                ToolStatusesCollection.Where(s => s.ToolStatus.StatusID == (int)ToolStatuses.MaintenancePending)
                    .ToList()
                    .ForEach(s => s.Clear());
            }

            //call this after the statuses have been created to catch the statuses
            OnPropertyChanged("ToolMaintenances");
            RefreshIsChanged();
        }

        public Action<SoundFiles, string> SoundCallback { get; set; }

        public VerificationStatusInfo VerificationInfo { get; set; }

        /// <summary>
        /// Sets the given verification flags, leaving the others as they are.
        /// </summary>
        public void InfoFlagSet(VerificationStatusInfo flags)
        {
            VerificationInfo |= flags;
        }

        /// <summary>
        /// Clears the given verification flags, leaving the others as they are.
        /// </summary>
        public void InfoFlagClear(VerificationStatusInfo flags)
        {
            VerificationInfo &= ~flags;
        }
        /// <summary>
        /// beingIssued is true for an issue, false for a return and null when the quantity is back
        /// at its stored value. silentMode asks the handler to skip prompts.
        /// </summary>
        public delegate void IssuedStateChange(ToolDisplay tool, bool? beingIssued, bool silentMode);
        public IssuedStateChange IssuedStateChange_VerificationUpdate { get; set; }

        public Action StatusOverlayRequest { get; set; }

        /// <summary>
        /// Queuing a log marks the tool changed, so the pending log is saved even when nothing else
        /// changed.
        /// </summary>
        private void AddExtraEventLog(WcfEventLog extraLog)
        {
            mExtraEventLogs.Add(extraLog);
            RefreshIsChanged();
        }

        /// <summary>
        /// Returns a copy and empties the queue, so each queued log is handed out only once.
        /// </summary>
        public List<WcfEventLog> GetExtraEventLogs()
        {
            var eventLogs = mExtraEventLogs.ToList();
            mExtraEventLogs.Clear();
            return eventLogs;
        }

        /// <summary>
        /// Adds an event to be recorded by the change queue thread when the user has completed entering explicit identification
        /// of who has released or added authentication for the issue process without explicit employee authorization.
        /// </summary>
        /// <param name="eventInfo">generic information common to all event logs</param>
        /// <param name="secondEmployeeId">the (virtual) employee that verified or authorized the issue of the tool</param>
        public void AddToolIssueVerificationConfirmedEventLog(EventLogInfo eventInfo,
            int? secondEmployeeId)
        {
            AddExtraEventLog(ToolConfirmationLogBuilder.ToolIssueVerificationConfirmed(
                eventInfo, null,
                Id, ToolInfo.HomeLocationID, Drawer,
                secondEmployeeId, MasterTool.IssueVerify));
        }

        /// <summary>
        /// Adds an event to be recorded by the change queue thread when the user has completed entering explicit identification
        /// of who has released or added authentication for the issue process, and has declined to enter another employee for the
        /// identified continuation of the issue process.
        /// </summary>
        /// <param name="eventInfo">generic information common to all event logs</param>
        public void AddToolIssueVerificationDeclinedEventLog(EventLogInfo eventInfo)
        {
            AddExtraEventLog(
                ToolConfirmationLogBuilder.ToolIssueVerificationDeclined(eventInfo, null,
                    Id, ToolInfo.HomeLocationID, Drawer, MasterTool.IssueVerify));
        }

        /// <summary>
        /// Adds an event to be recorded by the change queue thread when the user has completed entering explicit identification
        /// of who has released or added authentication for the return process without explicit employee authorization.
        /// </summary>
        /// <param name="eventInfo">generic information common to all event logs</param>
        /// <param name="secondEmployeeId">the (virtual) employee that verified or authorized the return of the tool</param>
        /// <param name="workLocationParentId">when present, and when confirmation fails, is used to create a tool activity with the specified workLocationParentId.</param>
        public void AddToolReturnVerificationConfirmedEventLog(EventLogInfo eventInfo, int? secondEmployeeId,
            int? workLocationParentId = null)
        {
            // The work location, generic location and work order come from the stored issue
            // record, not from values edited on the display.
            AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationConfirmed(
                eventInfo, null,
                Id, ToolInfo.HomeLocationID, Drawer,
                IssuedTool?.IssuedTool?.LocationId, IssuedTool?.IssuedTool?.GenericId, IssuedTool?.IssuedTool?.WorkOrder,
                secondEmployeeId, workLocationParentId,
                MasterTool.ReturnVerify));
        }

        /// <summary>
        /// Adds an event to be recorded by the change queue thread when the user has completed entering explicit identification
        /// of who has released or added authentication for the return process, and has declined to enter another employee for the
        /// identified continuation of the return process.
        /// </summary>
        /// <param name="eventInfo">generic information common to all event logs</param>
        /// <param name="workLocationParentId">when present, is used to create a tool activity with the specified workLocationParentId</param>
        public void AddToolReturnVerificationDeclinedEventLog(EventLogInfo eventInfo, int? workLocationParentId = null)
        {
            AddExtraEventLog(ToolConfirmationLogBuilder.ToolReturnVerificationDeclined(eventInfo, null,
                Id, ToolInfo.HomeLocationID, Drawer,
                IssuedTool?.IssuedTool?.LocationId, IssuedTool?.IssuedTool?.GenericId, IssuedTool?.IssuedTool?.WorkOrder,
                workLocationParentId,
                MasterTool.ReturnVerify));
        }
        #endregion

        #region AbstractKitDisplayLogic

        public bool IsKit { get; protected set; }

        private bool mIsInKit;
        public bool IsInKit
        {
            get { return mIsInKit; }
            private set
            {
                mIsInKit = value;
                OnPropertyChanged("IsInKit");
            }
        }

        private string mKitParent;
        public string KitParent
        {
            get { return mKitParent; }
            private set
            {
                mKitParent = value;
                OnPropertyChanged("KitParent");
            }
        }

        /// <summary>
        /// A pending pocket move counts toward IsChanged and is sent as the last argument of the
        /// WcfUpdate payload.
        /// </summary>
        private int? mNewPocketId;
        public int? NewPocketId
        {
            get { return mNewPocketId; }
            set { mNewPocketId = value;
                // RefreshIsChanged runs on every set, including a set back to null.
                RefreshIsChanged();
            }
        }
        #endregion

        #region IScreenObject

        public int Id => ToolInfo.ID;

        public string DisplayName => MasterTool.PartNumber;

        #endregion

        #region ILoggable
        public string LogInfo()
        {
            // The log text comes from ToolInfo when present, otherwise from a fallback string that
            // includes the tool id.
            return ToolInfo?.LogInfo() ?? "no tool info found: " + Id;
        }

        #endregion

        #region IHotLinkListProvider

        /// <summary>
        /// A multiple selection returns an empty list. A single selection builds options for the
        /// tool, its issue, its kit, its home location and its parent tool, depending on which of
        /// these exist.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var hotLinkOptions = new List<HotLinkOption>();

            if (isSingleSelection)
            {
                //tool
                hotLinkOptions.Add(new HotLinkOption(
                    HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool,
                    Id, HomeLocation?.Id ?? -1, -1, -1));

                //activity
                hotLinkOptions.Add(new HotLinkOption(
                    HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool,
                    Id, HomeLocation?.Id ?? -1, -1, -1));

                //employee issues
                if (IssuedTool != null)
                {
                    // A null ToolInfo makes this comparison false, so issue links are added only
                    // for a known tool that is not deactivated.
                    if (ToolInfo?.Deactivated == false)
                    {//employee
                    hotLinkOptions.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool,
                        Id, HomeLocation?.Id ?? -1, -1, -1));
                    //receipt
                    hotLinkOptions.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool,
                        Id, HomeLocation?.Id ?? -1, -1, -1));
                    }
                    
                }

                //kits and kit groups
                if (ToolInfo != null && !ToolInfo.ParentToolID.HasValue)
                    hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool,
                        Id, HomeLocation?.Id ?? -1, -1, -1));

                //deck
                if (HomeLocation != null)
                    hotLinkOptions.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location,
                        HomeLocation.Id, HomeLocation.Id, -1, -1));

                // The lifted comparison is false when ToolInfo or ParentToolID is null, so the
                // parent link is added only for kit members.
                if (ToolInfo?.ParentToolID > 0)
                    hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool,
                        ToolInfo.ParentToolID.Value, HomeLocation?.Id ?? -1, -1, -1));
            }

            // Menu groups the hot link enum no longer tells apart give identical options; each is kept once.

            hotLinkOptions = hotLinkOptions.GroupBy(o => (o.GroupMenuType, o.ObjectType, o.Id, o.SubId)).Select(g => g.First()).ToList();

            return hotLinkOptions;
        }


        #endregion
    }
}
