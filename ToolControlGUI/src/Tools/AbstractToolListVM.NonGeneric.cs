/*
 * Keeps a live list of the active tools at one location, loaded once from the database when the
 * view model is built, and shows it through a filtered and sorted collection view. Tool update
 * events, received on the UI thread, swap changed tools in place under CollectionLock. Refresh
 * recounts the per-user and all-user statistics under that same lock and then refilters the view.
 * ShowCurrentUser switches which statistics are primary and what the filter lets through. Dispose
 * must be called to release the tools and the two event subscriptions. An extension method sorts
 * import fields into part-number alternates and the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools;

public abstract class AbstractToolListVM : NotifyPropertyChangedBase, IDisposable
{
    public WcfEmployee Employee { get; protected set; }

    protected readonly IDisplayManagerInfo mInfo;

    /// <summary>
    /// Guards Tools against concurrent enumeration and change. Refresh, OnToolUpdateEvent and
    /// Dispose all take it before touching the collection.
    /// </summary>
    public object CollectionLock { get; } = new object();
    public ObservableCollectionRange<ToolDisplay> Tools
        { get; private set; } = new ObservableCollectionRange<ToolDisplay>();

    public ICollectionView ToolsView { get; protected set; }

    public ToolListStats CurrentUserStats { get; } =
                                               new ToolListStats($"👤{GUIStrings.MeShort}");
    public ToolListStats AllUsersStats { get; } =
                                           new ToolListStats($"👥{GUIStrings.AllUsersShort}");

    /// <summary>
    /// Mirrors AllUsersStats.NumManagedOut so that the UI can bind to a single number; it is set
    /// only at the end of Refresh.
    /// </summary>
    private int mNumManagedOutTools;

    /// <summary>
    /// When true, a tool issued to the current employee whose master tool has a ReturnVerify value
    /// counts toward NumNeedsVerify even without a verify or confirm status.
    /// </summary>
    private readonly bool mIncludePreVerifyInCount;

    public string PrimaryDataColumnHeader { get { return GUIStrings.PartNumber; } }

    public ICommand ToggleCurrentUserAllUsersCommand { get; }
    public ICommand EditInstanceCommand { get; }
    public ICommand ShowInventoryCommand { get; }

    public int NumManagedOutTools
    {
        get { return mNumManagedOutTools; }
        set
        {
            // Change notification is raised only on a real change, so repeated Refresh calls with
            // the same count stay silent.
            if (mNumManagedOutTools != value) {
                mNumManagedOutTools = value;
                OnPropertyChanged(nameof(NumManagedOutTools));
            }
        }
    }

    /// <summary>
    /// With ShowCurrentUser true this gives CurrentUserStats and AltSelectedStats gives
    /// AllUsersStats. With false the two are swapped.
    /// </summary>
    public ToolListStats CurrentSelectedStats
    {
        get { return ShowCurrentUser ? CurrentUserStats : AllUsersStats; }
    }

    public ToolListStats AltSelectedStats
    {
        get { return ShowCurrentUser ? AllUsersStats : CurrentUserStats; }
    }

    private bool mShowCurrentUser = false;
    public bool ShowCurrentUser
    {
        get { return mShowCurrentUser; }
        set
        {
            if (value != mShowCurrentUser) {
                mShowCurrentUser = value;
                OnPropertyChanged(nameof(ShowCurrentUser));
                // Both derived stats properties depend on this flag, so they are notified here
                // too. The view is not refiltered here; callers must refresh ToolsView themselves.
                OnPropertyChanged(nameof(CurrentSelectedStats));
                OnPropertyChanged(nameof(AltSelectedStats));
            }
        }
    }

    /// <summary>
    /// Added as-is to both NumNeedsVerify totals in Refresh, so that derived classes can count
    /// items that are not in Tools.
    /// </summary>
    protected int mAlternativeNeedsConfirmCount = 0;

    protected AbstractToolListVM(IDisplayManagerInfo info, WcfEmployee filteredEmployee,
                                int filteredLocationId, bool supportsEditInstance = false,
                                bool includePreVerifyInCount = true)
    {
        mInfo = info;
        Employee = filteredEmployee;
        mIncludePreVerifyInCount = includePreVerifyInCount;

        var s = new System.Diagnostics.Stopwatch();
        s.Start();
        Log.Write("Loading tools from database");
        using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
            dbConnection.Open();
            // Loads only the tools active for filteredLocationId. Later updates query by
            // mInfo.CurrentLocation.Id instead.
            Tools.AddRange(new ToolsDb(dbConnection).DisplayGetActiveForLocation(filteredLocationId));
        }
        s.Stop();
        // With no tools loaded this prints NaN for the per-tool average, because 0 is divided by
        // 0.0.
        Log.Write($"Loading {Tools.Count} tools took {s.ElapsedMilliseconds} msecs ({(s.ElapsedMilliseconds / (double)Tools.Count):0.0} per tool)");

        // This is a virtual call from the base constructor, so an override runs before the derived
        // constructor's body, and fields assigned there are still unset.
        ToolsViewInit();

        // DeferRefresh groups the filter and the three sort keys into a single refresh when the
        // block ends, instead of one refresh per change.
        using (ToolsView.DeferRefresh()) {
            ToolsView.Filter = new Predicate<object>(ToolsViewFilter);
            // Rows are ordered by ConditionSort first, ties are broken by PrimaryGridData, and any
            // remaining ties by ToolDescriptionString.
            ToolsView.SortDescriptions.Add(
               new SortDescription(nameof(AbstractToolDisplay.ConditionSort), ListSortDirection.Ascending));
            ToolsView.SortDescriptions.Add(new SortDescription(nameof(
                                                                   AbstractToolDisplay.PrimaryGridData),
                            ListSortDirection.Ascending));
            ToolsView.SortDescriptions.Add(
                new SortDescription(nameof(ToolDisplay.ToolDescriptionString),
                                    ListSortDirection.Ascending));
        }

        ToggleCurrentUserAllUsersCommand = new SimpleCommand {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => ToggleCurrentUserAllUsersCommandExecute()
        };
        EditInstanceCommand = new SimpleCommand {
            CanExecuteDelegate = x => supportsEditInstance,
            ExecuteDelegate = x => EditInstanceCommandExecute(x)
        };
        // The command parameter is cast straight to FilterInventoryPreActivateModes, so any other
        // parameter type throws InvalidCastException.
        ShowInventoryCommand = new SimpleCommand {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => ShowInventoryCommandExecute((FilterInventoryPreActivateModes)x)
        };

        // The final true keeps a strong reference to this subscriber, so the view model stays
        // reachable through the event manager until Dispose unsubscribes.
        mInfo.EventManager.GetEvent<ToolUpdateEvent>()
             .Subscribe(OnToolUpdateEvent, ThreadOption.UIThread, true);
        mInfo.EventManager.GetEvent<CultureChangedEvent>()
              .Subscribe(OnCultureUpdated, ThreadOption.UIThread, true);
    }

    private void OnCultureUpdated(Languages obj)
    {
        CurrentUserStats.DisplayName = $"👤{GUIStrings.MeShort}";
        AllUsersStats.DisplayName = $"👥{GUIStrings.AllUsersShort}";
    }

    protected virtual void LaunchDeviceStatus()
    {
    }

    private void ShowInventoryCommandExecute(FilterInventoryPreActivateModes mode)
    {
        // NeedsVerifyOrConfirm opens the wizard only when an employee is logged in. Otherwise it
        // falls through to the search overlay like any other mode.
        if (mode == FilterInventoryPreActivateModes.NeedsVerifyOrConfirm
            && mInfo.IsEmployeeLoggedIn) {
            LaunchConfirmVerifyWizard();
            return;
        }

        if (mode == FilterInventoryPreActivateModes.IssuedConsumables) {
            return;
        }

        if (mode == FilterInventoryPreActivateModes.ShowDeviceStatus) {
            LaunchDeviceStatus();
            return;
        }

        // The overlay gets the shared Tools list. The employee id is passed as a filter only in
        // current-user view with a mode other than NoFilter; otherwise it passes null.
        mInfo.EventManager.GetEvent<OverlayRequestEvent>()
              .Publish(new ToolSearchVM(Tools, mInfo, mode,
                                        ShowCurrentUser && mode != FilterInventoryPreActivateModes.NoFilter
                                            ? Employee.Id
                                            : (int?)null,
                                        Employee));
    }

    protected virtual void LaunchConfirmVerifyWizard()
    {
    }

    public virtual void Dispose()
    {
        // Each tool is disposed under the lock so that an update handler cannot swap items during
        // the loop.
        lock (CollectionLock) {
            foreach (var tool in Tools) {
                tool.Dispose();
            }
        }

        mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
       
        mInfo.EventManager.GetEvent<CultureChangedEvent>().Unsubscribe(OnCultureUpdated);
    }

    protected virtual void ToolsViewInit()
    {
        ToolsView = CollectionViewSource.GetDefaultView(Tools);
    }

    /// <summary>
    /// In current-user view only tools issued to Employee pass. In all-users view any tool that is
    /// issued or has an alerted status passes.
    /// </summary>
    protected virtual bool ToolsViewFilter(object item)
    {
        var tool = item as AbstractToolDisplay;
        if (ShowCurrentUser) {
            return tool.IsIssuedForEmployee(Employee.Id);
        }

        return tool.IsIssued || tool.IsStatusAlerted;
    }

    protected virtual void Refresh()
    {
        lock (CollectionLock) {
            // CurrentUserStats is recomputed only while an employee is logged in; otherwise it
            // keeps its last values.
            if (mInfo.IsEmployeeLoggedIn) {
                //show current user's stats 
                var tools = (from t in Tools where t.IsIssuedForEmployee(Employee.Id) select t).ToList();
                // Managed-out-of-box tools go into their own counter and are left out of the
                // issued, consumable and alert counts.
                CurrentUserStats.NumIssued = tools.Count(t => t.IsIssuedReturnable && !t.IsManagedOutOfBox);
                CurrentUserStats.NumIssuedConsumable =
                    tools.Count(t => t.IsIssuedNonReturnable && !t.IsManagedOutOfBox);
                CurrentUserStats.NumManagedOut = tools.Count(t => t.IsManagedOutOfBox);
                CurrentUserStats.NumAlerts =
                    tools.Count(t => t.IsStatusAlerted && !t.IsManagedOutOfBox);
                // A tool counts when it is not managed out of box and either (pre-verify is
                // included, it is issued to Employee and ReturnVerify has a value) or it has a
                // NeedsConfirm or NeedsVerification status whose employee is null or Employee.
                // This is done over all of Tools, not just the issued subset.
                CurrentUserStats.NumNeedsVerify = Tools.Count(t => (mIncludePreVerifyInCount
                                                                    && t.IsIssuedForEmployee(
                                                                        Employee.Id)
                                                                    && t.MasterTool
                                                                        .ReturnVerify
                                                                        .HasValue
                                                                    || t.ToolStatusesCollection.Any(
                                                                        ts => (ts.StatusType.Id
                                                                                   ==
                                                                                   (int)ToolStatuses.NeedsConfirm
                                                                               || ts.StatusType
                                                                                         .Id
                                                                               == (int)ToolStatuses
                                                                                   .NeedsVerification)
                                                                             && (ts.Employee
                                                                                 == null
                                                                                 || ts.Employee
                                                                                       .Id
                                                                                 == Employee
                                                                                    .Id)))
                                                                   && !t.IsManagedOutOfBox)
                                                       + mAlternativeNeedsConfirmCount;

                // IsAllGood is true only when there are no device alerts and every listed counter
                // is zero. NumManagedOut is not part of this check.
                CurrentUserStats.IsAllGood = !CurrentUserStats.DeviceHasAlerts
                                             && CurrentUserStats.NumIssued == 0
                                             && CurrentUserStats.NumIssuedConsumable == 0
                                             && CurrentUserStats.NumAlerts == 0
                                             && CurrentUserStats.NumNeedsVerify == 0;
            }

            //show all users stats
            AllUsersStats.NumNeedsVerify =
                Tools.Count(t => (mIncludePreVerifyInCount
                                  && t.IsIssuedForEmployee(Employee.Id)
                                  && t.MasterTool.ReturnVerify.HasValue
                                  || t.ToolStatusesCollection.Any(ts => ts.StatusType.Id
                                                              == (int)ToolStatuses.NeedsConfirm
                                                              || ts.StatusType.Id
                                                              == (int)ToolStatuses
                                                                  .NeedsVerification)
                                                     && !t.IsManagedOutOfBox))
                + mAlternativeNeedsConfirmCount;

            AllUsersStats.NumIssued = Tools.Count(t => t.IsIssuedReturnable && !t.IsManagedOutOfBox);
            AllUsersStats.NumIssuedConsumable =
                Tools.Count(t => t.IsIssuedNonReturnable && !t.IsManagedOutOfBox);
            // Unlike the per-user count, IsIssued is required here as well as IsManagedOutOfBox.
            AllUsersStats.NumManagedOut =
                Tools.Count(t => t.IsIssued && t.IsManagedOutOfBox);
            AllUsersStats.NumAlerts =
                Tools.Count(t => t.IsStatusAlerted && !t.IsManagedOutOfBox);

            AllUsersStats.IsAllGood = !AllUsersStats.DeviceHasAlerts
                                      && AllUsersStats.NumIssued == 0
                                      && AllUsersStats.NumIssuedConsumable == 0
                                      && AllUsersStats.NumAlerts == 0
                                      && AllUsersStats.NumNeedsVerify == 0;

            NumManagedOutTools = AllUsersStats.NumManagedOut;
        }

        // This runs after the lock is released, so the view refilters against the updated stats
        // and collection.
        ToolsView.Refresh();
    }

    private void ToggleCurrentUserAllUsersCommandExecute()
    {
        Log.Write("User input");
        // The setter only notifies. The refresh is queued through the dispatcher so that the
        // toggle's UI changes are drawn before the slower refilter.
        ShowCurrentUser = !ShowCurrentUser;
        //the delay between ToolsView.Refresh and UI update was noticeable, this should help
        Application.Current.Dispatcher.BeginInvoke(new Action(() => ToolsView.Refresh()));
    }

    protected virtual void EditInstanceCommandExecute(object selectedItem)
    {
        Log.Write("User input");
        Log.Write("Not Implemented");
    }

    /// <summary>
    /// Each id is handled separately. A duplicate id is processed again, and the second fetch
    /// replaces the tool added for the first one.
    /// </summary>
    protected virtual void OnToolUpdateEvent(List<int> updates)
    {
        lock (CollectionLock) {
            using var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString);
            dbConnection.Open();
            ToolsDb toolsDb = new ToolsDb(dbConnection);
            ToolDisplayCache displayCache = new ToolDisplayCache(dbConnection, mInfo.UserDefinedFieldCache);

            foreach (var toolId in updates) {
                //either remove or modify the tool in the current list
                var match = Tools.FirstOrDefault(t => t.Id == toolId);
                // A null result means the tool is no longer active at the current location, so it
                // is removed and nothing is added.
                ToolDisplay updatedTool = toolsDb.DisplayGetActiveByIdForLocation(toolId,
                                                  mInfo.CurrentLocation.Id,
                                                  displayCache);

                if (match != null) {
                    // The old instance is always removed and disposed when found, even if an
                    // updated copy follows. Listeners bound to the old object must reattach via
                    // AddToolCallbacksWithRefresh.
                    Tools.Remove(match);
                    if (updatedTool == null) {
                        //tool is being deactivated, fire the deactivated property changed event before it is removed to clean up anything it that was listening
                        match.ToolInfo.Deactivated = true;
                        match.ExecuteChangedCallbacks();
                    }

                    match.Dispose();
                }

                if (updatedTool != null) {
                    Tools.Add(updatedTool);
                    // This hook is where derived classes wire change callbacks and trigger a
                    // Refresh. The base class does neither, so stats are not recounted here.
                    AddToolCallbacksWithRefresh(updatedTool);
                }
            }
        }
    }

    protected virtual void AddToolCallbacksWithRefresh(ToolDisplay tool)
    {
    }
}

public static class ToolImportMappableFieldsExtensionMethods
{
    /// <summary>
    /// Returns true for the six fields that can stand in for a part number and false for the four
    /// listed others. Any other enum value throws NotImplementedException, so adding a new field
    /// requires a case here.
    /// </summary>
    public static bool IsPartNumberAlternate(this ToolImportMappableFields field)
    {
        switch (field) {
        case ToolImportMappableFields.CustomerID:
        case ToolImportMappableFields.Tag:
        case ToolImportMappableFields.Description:
        case ToolImportMappableFields.SerialNumber:
        case ToolImportMappableFields.UserDefinedField01:
        case ToolImportMappableFields.UserDefinedField02:
            return true;

        case ToolImportMappableFields.PartNumber:
        case ToolImportMappableFields.Quantity:
        case ToolImportMappableFields.HomeLocation:
        case ToolImportMappableFields.IssueBehavior:
            return false;

        default:
            throw new NotImplementedException(field.ToString());
        }
    }
}
