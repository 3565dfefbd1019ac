/*
 * Base view model for tool lists tied to an employee: it loads tool display rows from the
 * database, keeps a display cache and applies incoming tool updates. The constructor subscribes to
 * tool, culture, status-type and service-parameter events on background threads, and Dispose
 * removes those subscriptions. Tool updates can be paused; while paused, incoming tool ids are
 * queued, and on resume they are replayed once, without duplicates, on a worker task. Status-type
 * and parameter changes only mark the cache invalid, while BuildToolsList rebuilds it and clears
 * the mark. Subclasses supply row loading, update handling, verification candidates and search
 * launching.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Filters;
using ToolControlGUI.UserDefinedFields;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Tools that are meant to be tagged to/from users  
    /// </summary>
    public abstract class AbstractToolInventoryListVM<T_TOOLDISPLAY> : AbstractToolListVM<T_TOOLDISPLAY>, IAbstractToolInventoryListVM
        where T_TOOLDISPLAY : class, IToolDisplay
    {
        /// <summary>
        /// Employee that tool transactions will be acted upon
        /// </summary>
        public WcfEmployee Employee { get; protected set; }

        /// <summary>
        /// Re-fills the ToolDisplayCache
        /// </summary>
        protected bool mDisplayCacheInvalid;

        /// <summary>
        /// Replaced by each BuildToolsList and null before the first build, which is why
        /// PrimaryHeader reads it with null checks.
        /// </summary>
        protected ToolDisplayCache mToolDisplayCache;

        /// <summary>
        /// The pause flag and pending list are only touched under mToolUpdatePauseLockObject; the
        /// list may hold repeated ids until resume.
        /// </summary>
        private bool mToolUpdatePaused;
        private readonly object mToolUpdatePauseLockObject = new object();
        private readonly List<int> mToolUpdatesPending = new List<int>();

        #region Selection

        public ToolListStats CurrentUserStats { get; }
        public ToolListStats AllUsersStats { get; }
        private bool mShowCurrentUser;
        /// <summary>
        /// Setting the same value does nothing; a change also notifies CurrentSelectedStats and
        /// AltSelectedStats because both are derived from this flag.
        /// </summary>
        public virtual bool ShowCurrentUser
        {
            get => mShowCurrentUser;
            set
            {
                if (value != mShowCurrentUser)
                {
                    mShowCurrentUser = value;
                    OnPropertyChanged(nameof(ShowCurrentUser));
                    OnPropertyChanged(nameof(CurrentSelectedStats));
                    OnPropertyChanged(nameof(AltSelectedStats));
                }
            }
        }

        /// <summary>
        /// Null means all users; when ShowCurrentUser is true, Employee must be set.
        /// </summary>
        protected int? GetShownEmployeeId()
        {
            return ShowCurrentUser ? (int?)Employee.Id : null;
        }

        #endregion

        public override string PrimaryHeader => mToolDisplayCache?.PrimaryHeaderGetter?.Invoke();

        protected AbstractToolInventoryListVM(IDisplayManagerInfo info, WcfEmployee filteredEmployee, int filteredLocationId, bool supportsEditInstance = false) : base(info, filteredLocationId, supportsEditInstance)
        {
            CurrentUserStats = new ToolListStats("👤" + GUIStrings.MeShort, null);
            // Only the all-users stats get a callback, and it notifies NumManagedOutTools, which
            // is read from this object.
            AllUsersStats = new ToolListStats("👥" + GUIStrings.AllUsersShort, () =>
            {
                OnPropertyChanged(nameof(NumManagedOutTools));
            });

            Employee = filteredEmployee;

            ToggleCurrentUserAllUsersCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolBaseVmToggleCurrentUserCommand, HandlerType.DisplayOverlay_Background)
                                               {
                                                   CanExecuteDelegate = x => true,
                                                   ExecuteDelegate = x => ToggleCurrentUserAllUsersCommandExecute()
                                               };
            // The command parameter is cast to FilterInventoryPreActivateModes, so callers must
            // pass that enum.
            ShowInventoryCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractToolInventoryListVmShowInventoryCommand, HandlerType.DisplayOverlay_Background)
                                               {
                                                   CanExecuteDelegate = x => true,
                                                   ExecuteDelegate = x => ShowInventoryCommandExecute((FilterInventoryPreActivateModes)x)
                                               };

            //Constructed on a calling thread with no dispatcher (will not process on dispatcher)
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, 
                                                                     ThreadOption.BackgroundThread, 
                                                                     true);
            mInfo.EventManager.GetEvent<CultureChangedEvent>().Subscribe(OnCultureUpdated, 
                                                                         ThreadOption.BackgroundThread, 
                                                                         true);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Subscribe(OnStatusTypeUpdatedEvent, 
                                                                           ThreadOption.BackgroundThread, 
                                                                           true);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdatedEvent, 
                                                                                  ThreadOption.BackgroundThread, 
                                                                                  true);
        }

        protected override void ToolsViewAddSorts()
        {
            //Important: Set the default sort first so that the other handlers for tool status changes 
            //do not try to reference modified form of ConditionSort
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Rows are sorted ascending by their ConditionSort property, added on the UI
                // thread with any exception surfaced on the calling thread.
                ToolsView.SortDescriptions.Add(new System.ComponentModel.SortDescription("ConditionSort", System.ComponentModel.ListSortDirection.Ascending));
            });           
            base.ToolsViewAddSorts();
        }

        private void OnServiceParametersUpdatedEvent(WcfServiceParameters newParams)
        {
            // Any change to either user-defined field title or to the primary or detail format
            // makes the cached display text stale, so the cache is marked invalid.
            if (!string.Equals(newParams.UserDefinedFieldTitleTool01, mToolDisplayCache.UserDefinedFieldTitle01) ||
                !string.Equals(newParams.UserDefinedFieldTitleTool02, mToolDisplayCache.UserDefinedFieldTitle02) ||
                !string.Equals(newParams.ToolDisplayFormattingPrimary, mToolDisplayCache.PrimaryStringFormat) ||
                !string.Equals(newParams.ToolDisplayFormattingDetails, mToolDisplayCache.DetailsStringFormat))
            {
                mDisplayCacheInvalid = true;
            }
        }

        private void OnStatusTypeUpdatedEvent(int statusTypeId)
        {
            //Re-fill the lists because the Status names may have been changed
            mDisplayCacheInvalid = true;
        }

        private void OnCultureUpdated(Languages obj)
        {
            // Rebuilds the labels with the same symbol prefixes as the constructor, using the
            // strings of the new culture.
            CurrentUserStats.DisplayName = "👤" + GUIStrings.MeShort;
            AllUsersStats.DisplayName = "👥" + GUIStrings.AllUsersShort;
        }

        /// <summary>
        /// Only to be used by a device specific instance on the UI thread
        /// </summary>
        protected virtual void LaunchDeviceStatus()
        {

        }

        protected void ShowInventoryCommandExecute(FilterInventoryPreActivateModes mode)
        {
            Log.Write($"User input, mode: {mode}");
            // The verify-or-confirm mode is handled only when an employee is logged in; otherwise
            // it falls through to the tool search with that mode. The issued-consumables mode does
            // nothing here.
            if (mode == FilterInventoryPreActivateModes.NeedsVerifyOrConfirm && mInfo.IsEmployeeLoggedIn)
            {
                HandleOnDemandConfirmVerificationRequest();
            }
            else if (mode == FilterInventoryPreActivateModes.IssuedConsumables)
            {
            }
            else if (mode == FilterInventoryPreActivateModes.ShowDeviceStatus)
            {
                LaunchDeviceStatus();
            }
            else
            {
                //Show a Tool Managment VM here with some sort of additional filter mode...
                //Tool Management is like Asset Management - a view of the tools with hooks
                //into lower level maintenance functions - allowing adjustment(ChainStructure) of the tool
                LaunchToolSearchVM(mode);
            }
        }

        protected abstract void LaunchToolSearchVM(FilterInventoryPreActivateModes mode);

        protected virtual void LaunchConfirmVerifyWizard()
        {

        }

        public override void Dispose()
        {
            // Each subscription made in the constructor is removed after base disposal.
            base.Dispose();
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            mInfo.EventManager.GetEvent<CultureChangedEvent>().Unsubscribe(OnCultureUpdated);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Unsubscribe(OnStatusTypeUpdatedEvent);
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdatedEvent);
        }

        protected override void BuildToolsList(int filteredLocationId)
        {
            // Errors are routed to the display handler; if loading fails, Tools keeps its previous
            // contents.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.AbstractToolInventoryListVmConstructorBuildToolsList, mInfo,
                () =>
                {
                    List<T_TOOLDISPLAY> tmp;
                    using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        // The cache is rebuilt first, the invalid flag cleared and PrimaryHeader
                        // notified, because the header and the rows both read from the new cache.
                        mToolDisplayCache = new ToolDisplayCache(dbConnection, mInfo.UserDefinedFieldCache);
                        mDisplayCacheInvalid = false;
                        OnPropertyChanged(nameof(PrimaryHeader));
                        tmp = GetAllToolDisplays(dbConnection, mToolDisplayCache, 
                                                 mInfo.UserDefinedFieldCache, filteredLocationId);
                    }

                    // Tools is replaced only after the connection is closed, in a single
                    // clear-and-add.
                    Tools.ClearAndAddRange(tmp);
                });
        }

        protected abstract List<T_TOOLDISPLAY> GetAllToolDisplays(DbConnection dbConnection, ToolDisplayCache cache,
                                                                  UserDefinedFieldCacheManager userDefinedFieldCache, int filteredLocationId);

        #region Get Verification Count

        /// <summary>
        /// With no argument the count covers candidates for every employee.
        /// </summary>
        protected virtual int VerifyCountGet(int? employeeId = null)
        {
            return VerificationOnDemandCandidates(employeeId).Count();
        }

        protected IEnumerable<T_TOOLDISPLAY> VerificationOnDemandCandidates()
        {
            // Uses the current toggle: the logged-in employee's id, or null for all users.
            return VerificationOnDemandCandidates(GetShownEmployeeId());
        }

        protected abstract IEnumerable<T_TOOLDISPLAY> VerificationOnDemandCandidates(int? employeeId);

        protected abstract void HandleOnDemandConfirmVerificationRequest();
        #endregion

        #region Commands

        /// <summary>
        /// CurrentSelectedStats and AltSelectedStats always return opposite members of the pair.
        /// </summary>
        public ToolListStats CurrentSelectedStats => ShowCurrentUser ? CurrentUserStats : AllUsersStats;
        public virtual int CurrentSelectedStatsHeight => 48;

        public ToolListStats AltSelectedStats => ShowCurrentUser ? AllUsersStats : CurrentUserStats;
        public virtual bool AltSelectedStatsCollapsed => false;


        private void ToggleCurrentUserAllUsersCommandExecute()
        {
            // The view is refreshed after toggling so it reflects the new selection.
            ShowCurrentUser = !ShowCurrentUser;
            ToolsView.RefreshOnUIThread();
        }

        /// <summary>
        /// Setting the current state again does nothing. On resume, queued ids are reduced to
        /// distinct values and replayed in one call on a worker task. Example: while paused,
        /// updates [1,2] and [2,5] queue [1,2,2,5], and resuming replays [1,2,5]. That task calls
        /// OnToolUpdateEvent, which needs this lock, so it cannot start processing until the lock
        /// is released.
        /// </summary>
        public void UpdateToolUpdatePause(bool isPaused)
        {
            lock(mToolUpdatePauseLockObject)
            {
                if (mToolUpdatePaused != isPaused)
                {
                    mToolUpdatePaused = isPaused;
                    if (!isPaused && mToolUpdatesPending.Count > 0)
                    {
                        List<int> pendingUpdates = mToolUpdatesPending.Distinct().ToList();
                        mToolUpdatesPending.Clear();
                        Task.Run(() => OnToolUpdateEvent(pendingUpdates));
                    }
                }
            }
        }

        public ICommand ToggleCurrentUserAllUsersCommand { get; }
        public int NumManagedOutTools => AllUsersStats.NumManagedOut;

        private bool mIsEmployeeLoggedIn;

        /// <summary>
        /// The value read always comes from mInfo; the setter only records a local copy and raises
        /// a change notification when that copy differs.
        /// </summary>
        public bool IsEmployeeLoggedIn
        {
            get { return mInfo.IsEmployeeLoggedIn; }
            set
            {
                if (mIsEmployeeLoggedIn != value)
                {
                    mIsEmployeeLoggedIn = value;
                    OnPropertyChanged(nameof(IsEmployeeLoggedIn));
                }
            }
        }

        public ICommand ShowInventoryCommand { get; }

        #endregion

        #region Tool Updates

        /// <summary>
        /// Receives an open connection and the changed tool ids, and is called while CollectionLock
        /// is held.
        /// </summary>
        protected abstract void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced);

        protected void OnToolUpdateEvent(List<int> updates)
        {
            // Event-driven updates are treated as not manually forced.
            OnToolUpdateEvent(updates, false);
        }

        protected void OnToolUpdateEvent(List<int> updates, bool updateWasManuallyForced)
        {
            // The pause check and queueing share a lock with UpdateToolUpdatePause, so an update
            // cannot slip between a pause and its flag being set; the lock is released before any
            // database work.
            lock (mToolUpdatePauseLockObject)
            {
                if (mToolUpdatePaused)
                {
                    mToolUpdatesPending.AddRange(updates);
                    return;
                }
            }
            // CollectionLock is held across the database update and Refresh(false), so updates
            // never run at the same time as each other or as other code using that lock.
            lock (CollectionLock)
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    ToolUpdateHandler(dbConnection, updates, updateWasManuallyForced);
                }
                Refresh(false);
            }
        }
        #endregion
    }
}
