/*
 * ToolListStats keeps counts of tools by category, plus an all-good flag, for binding in the UI.
 * AbstractToolDisplayListVM fills its list with ToolDisplay items for one location through
 * ToolDisplayGetter. Its view shows tools that are issued or status-alerted, or only those issued
 * to the current employee when ShowCurrentUser is set. On each refresh it recomputes the
 * current-user and all-users stats. For each updated tool id it reloads the display and swaps it
 * into Tools in place of the old one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common;
using Common.Timers;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;
using System.Xml.Linq;
using ToolControlSystem.Enums;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using System.Data.Common;
using ToolControlSystem.Wcf;
using System.ComponentModel;
using System.Windows.Controls;
using ToolControlGUI.UserDefinedFields;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Each setter raises PropertyChanged only when the value actually differs, so repeated Refresh
    /// calls with unchanged counts cause no UI churn.
    /// </summary>
    public class ToolListStats : NotifyPropertyChangedBase
    {
        private int mNumIssued;
        public int NumIssued { get { return mNumIssued; } set { if (mNumIssued != value) { mNumIssued = value; OnPropertyChanged(nameof(NumIssued)); } } }

        private int mNumIssuedConsumable;
        public int NumIssuedConsumable { get { return mNumIssuedConsumable; } set { if (mNumIssuedConsumable != value) { mNumIssuedConsumable = value; OnPropertyChanged(nameof(NumIssuedConsumable)); } } }

        private int mNumAlerts;
        public int NumAlerts { get { return mNumAlerts; } set { if (mNumAlerts != value) { mNumAlerts = value; OnPropertyChanged(nameof(NumAlerts)); } } }

        private int mNumStatuses;
        public int NumStatuses { get { return mNumStatuses; } set { if (mNumStatuses != value) { mNumStatuses = value; OnPropertyChanged(nameof(NumStatuses)); } } }

        private int mNumManagedOut;
        /// <summary>
        /// Besides the usual notification, a real change in this count also invokes the optional
        /// callback given to the constructor.
        /// </summary>
        public int NumManagedOut { get { return mNumManagedOut; } set { if (mNumManagedOut != value) { mNumManagedOut = value; OnPropertyChanged(nameof(NumManagedOut)); mNumManagedOutChanged?.Invoke(); } } }

        private int mNumNeedsVerify;
        public int NumNeedsVerify { get { return mNumNeedsVerify; } set { if (mNumNeedsVerify != value) { mNumNeedsVerify = value; OnPropertyChanged(nameof(NumNeedsVerify)); } } }

        private int mNumForPickUp;
        public int NumForPickUp { get { return mNumForPickUp; } set { if (mNumForPickUp != value) { mNumForPickUp = value; OnPropertyChanged(nameof(NumForPickUp)); } } }
         
        private int mNumForDelivery;
        public int NumForDelivery { get { return mNumForDelivery; } set { if (mNumForDelivery != value) { mNumForDelivery = value; OnPropertyChanged(nameof(NumForDelivery)); } } }

        /// <summary>
        /// Optional callback from the constructor; may be null, in which case NumManagedOut changes
        /// only notify bindings.
        /// </summary>
        private Action mNumManagedOutChanged;

        private bool mIsAllGood;
        public bool IsAllGood { get { return mIsAllGood; } set { if (mIsAllGood != value) { mIsAllGood = value; OnPropertyChanged(nameof(IsAllGood)); } } }

        private bool mDeviceHasAlerts;
        public bool DeviceHasAlerts { get { return mDeviceHasAlerts; } set { if (mDeviceHasAlerts != value) { mDeviceHasAlerts = value; OnPropertyChanged(nameof(DeviceHasAlerts)); } } }

        private string mDisplayName;
        public string DisplayName { get { return mDisplayName; } set { if (mDisplayName != value) { mDisplayName = value; OnPropertyChanged(nameof(DisplayName)); } } }

        /// <summary>
        /// Tools managed out of box are left out of the issued and alert counts and counted only in
        /// NumManagedOut. NumStatuses counts every tool with at least one active status, managed
        /// out or not.
        /// </summary>
        public void Refresh(IEnumerable<ToolDisplay> tools, Func<int> verifyCountGet, List<(WcfToolInProcess, IDropOffToolDisplay)> toolsInProcess, bool additionalAllGoodCheck = true)
        {
            NumIssued = tools.Count(t => t.IsIssuedReturnable && !t.IsManagedOutOfBox);
            NumIssuedConsumable = tools.Count(t => t.IsIssuedNonReturnable && !t.IsManagedOutOfBox);
            NumManagedOut = tools.Count(t => t.IsManagedOutOfBox);
            NumAlerts = tools.Count(t => t.IsStatusAlerted && !t.IsManagedOutOfBox);
            NumStatuses = tools.Count(t => t.ToolStatusesCollection.Where(ts => ts.IsActive).Count() > 0);

            // A null delegate counts as zero tools needing verification.
            NumNeedsVerify = verifyCountGet?.Invoke() ?? 0;

            // Entries with no destination employee count as pick-ups and the rest as deliveries; a
            // null list gives zero for both.
            NumForPickUp = toolsInProcess?.Where(x => !x.Item1.DestEmpId.HasValue).Count() ?? 0;
            NumForDelivery = toolsInProcess?.Where(x => x.Item1.DestEmpId.HasValue).Count() ?? 0;

            // DeviceHasAlerts is not set here and must be kept current by the caller. Example:
            // zero issued, consumable, alert and verify counts, no device alerts and a null or
            // empty in-process list give true. One issued returnable tool gives false.
            // NumManagedOut and NumStatuses never affect the result.
            IsAllGood = additionalAllGoodCheck && !DeviceHasAlerts && !(toolsInProcess?.Count > 0) && (NumIssued == 0 && NumIssuedConsumable == 0 && NumAlerts == 0 && NumNeedsVerify == 0);
        }

        public ToolListStats(string displayName, Action numManagedOutChanged = null)
        {
            DisplayName = displayName;
            mNumManagedOutChanged = numManagedOutChanged;
        }
    }

    public abstract class AbstractToolDisplayListVM : AbstractToolInventoryListVM<ToolDisplay>
    {
        protected AbstractToolDisplayListVM(IDisplayManagerInfo info, WcfEmployee filteredEmployee, int filteredLocationId, bool supportsEditInstance = false) : base(info, filteredEmployee, filteredLocationId, supportsEditInstance)
        {
        }

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            // The current employee's id is passed only when ShowCurrentUser is on and the mode
            // allows a current-user filter; otherwise the search opens unfiltered by user.
            new ToolSearchVM(Tools, mInfo, mode, ShowCurrentUser && mode.IsCurrentUserFilterable() ? Employee.Id : default(int?), Employee).Launch();
        }

        protected override List<ToolDisplay> GetAllToolDisplays(DbConnection dbConnection, ToolDisplayCache cache, UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId)
        {
            return GetAllToolInventory(dbConnection, cache, userDefinedFieldCache, filteredLocationId);
        }

        /// <summary>
        /// Static so the same location-filtered load can be run without a view model instance.
        /// </summary>
        public static List<ToolDisplay> GetAllToolInventory(DbConnection dbConnection, ToolDisplayCache cache, UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId)
        {
            ToolDisplayGetter getter = new ToolDisplayGetter(dbConnection, cache, userDefinedFieldCache);
            return getter.FilterByLocationId(filteredLocationId);
        }

        protected override bool ToolsViewFilter(object item)
        {
            return ToolDisplayViewFilter(item as AbstractToolDisplay, ShowCurrentUser ? Employee.Id : default(int?));
        }

        /// <summary>
        /// With an employee id, only tools issued to that employee pass, so alerted tools not
        /// issued to them are hidden. Without one, any issued or status-alerted tool passes.
        /// </summary>
        public static bool ToolDisplayViewFilter(AbstractToolDisplay toolDisplay, int? employeeIdFilter)
        {
            if (employeeIdFilter.HasValue)
                return toolDisplay.IsIssuedForEmployee(employeeIdFilter.Value);

            return toolDisplay.IsIssued || toolDisplay.IsStatusAlerted;
        }

        protected override void RefreshSpecialHandler(bool listRebuilt)
        {
            // Current-user stats are refreshed only while someone is logged in; otherwise they
            // keep their previous values.
            IsEmployeeLoggedIn = mInfo.IsEmployeeLoggedIn;
            if (mInfo.IsEmployeeLoggedIn)
                CurrentUserStats.Refresh(Tools.Where(t => t.IsIssuedForEmployee(Employee.Id)).ToList(), () => VerifyCountGet(Employee?.Id), null);

            AllUsersStats.Refresh(Tools, () => VerifyCountGet(null), null);
        }

        /// <summary>
        /// Each id is looked up in the current list and reloaded for the current location. The pair
        /// is handed to the overload with deferListRefresh true, so per-tool callbacks can hold off
        /// refreshing the list during the batch.
        /// </summary>
        protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
        {
            var getter = new ToolDisplayGetter(dbConnection, mToolDisplayCache, mInfo.UserDefinedFieldCache);
            foreach (var toolId in updates)
            {
                var oldTool = Tools.FirstOrDefault(t => t.Id == toolId);
                var newTool = getter.GetByToolIdAndLocationId(toolId, mInfo.CurrentLocation.Id);
                ToolUpdateHandler(oldTool, newTool, true, updateWasManuallyForced);
            }
        }

        /// <summary>
        /// Both present: replace. Old only: the tool is marked deactivated, its change callbacks
        /// fire, and it is disposed. New only: it is added. Neither: nothing happens. The old
        /// display is disposed after removal even when it is replaced.
        /// </summary>
        protected virtual void ToolUpdateHandler(ToolDisplay oldTool, ToolDisplay newTool, bool deferListRefresh, bool updateWasManuallyForced)
        {
            if (oldTool != null)
            {
                Tools.Remove(oldTool);
                if (newTool == null)
                {
                    // Deactivated is set before the callbacks run so listeners see the tool as
                    // gone.
                    oldTool.ToolInfo.Deactivated = true;
                    oldTool.ExecuteChangedCallbacks();
                }
                oldTool.Dispose();
            }

            if (newTool != null)
            {
                Tools.Add(newTool);
                AddToolCallbacksWithRefresh(newTool, deferListRefresh);
            }
        }

        /// <summary>
        /// Empty by default; subclasses attach their per-tool callbacks here after a tool is added.
        /// </summary>
        protected virtual void AddToolCallbacksWithRefresh(ToolDisplay tool, bool deferListRefresh)
        {
        }
    }
}
