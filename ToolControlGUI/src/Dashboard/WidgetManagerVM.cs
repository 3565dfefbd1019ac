/*
 * Keeps the widgets of one dashboard, refreshes their data, and lets the user add, delete, save or
 * discard the layout. The constructor builds the widget-type menu and commands, subscribes to
 * data-change events and loads widgets in the background. LoadWidgets turns stored definitions
 * into display widgets and forces a Refresh. Refresh is throttled: it runs only while the tab is
 * selected and no edit is pending, and then it blocks further runs until a one-shot timer fires.
 * Requests that arrive in the meantime set mDeferredRefresh, so the timer or reselecting the tab
 * replays them. ExecuteHotLink starts an edit session, and saving or clearing ends it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Customizations;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Manages and Saves the complete list of widgets/gimmicks on a given Dashboard. 
    /// </summary>
    public class WidgetManagerVM : NotifyPropertyChangedBase, IAdminTabItem
    {
        /// <summary>
        /// List of availalble widget types
        /// </summary>
        public List<NameId> AvailableWidgetTypes { get; } = new List<NameId>();

        /// <summary>
        /// Entries are added only through BuildWidgetForDisplay. Refresh calls each entry's Widget
        /// without a null check. LoadWidgets replaces the whole list, and the new and delete
        /// commands change single entries.
        /// </summary>
        public ObservableCollectionRange<CustomDashboardWidget> CustomWidgets { get; private set; }
   
        /// <summary>
        /// True during an edit session. It enables all four commands through CanExecuteEdits, makes
        /// non-forced refreshes defer, and stops OnCustomizationsRefreshed from reloading over
        /// unsaved edits.
        /// </summary>
        public bool IsChanged
        {
            get => mIsChanged;
            set
            {
                mIsChanged = value;
                OnPropertyChanged("IsChanged");
            }
        }

        public bool IsFiltered { get; }

        public void ClearFilters()
        {

        }

        /// <summary>
        /// An AdditionalId of -1 selects the current employee's personal dashboard; any other value
        /// selects the global one. An Id other than -1 loads that stored customization. An Id of -1
        /// loads this GUI type's dashboard target for the chosen scope. The Id is kept so that
        /// saving writes back to it. IsChanged is set after loading, and the forced refresh inside
        /// LoadWidgets has already run by then.
        /// </summary>
        public void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            mEditingForCurrentEmployee = hotLink.AdditionalId == -1;
            mCurrentEditingId = hotLink.Id;

            if (hotLink.Id != -1)
            {
                LoadWidgets(
                    mInfo.CustomizationOptions.GetCustomizedDashboard(
                        new DbSyncer(mInfo).StreamCustomizations(null, null, hotLink.Id).FirstOrDefault()));
            }
            else
            {
                LoadWidgets(
                    mInfo.CustomizationOptions.GetDashboardCustomizationTarget(mInfo.GuiType,
                        mEditingForCurrentEmployee));
            }

            EditMessage = mEditingForCurrentEmployee
                ? GUIStrings.Editing + ": " + GUIStrings.Personal + " " + GUIStrings.Custom
                : GUIStrings.Editing + ": " + GUIStrings.Global + " " + GUIStrings.Custom;

            IsChanged = true;
            
        }

        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// When set, this ID is used instead of the current location's ID for the refresh query,
        /// and it is passed to every widget that is built.
        /// </summary>
        private readonly int? mCurrentLocationIdOverride;
        private bool mIsChanged;
        /// <summary>
        /// ID of the customization to save into. It is reset to -1 after each save.
        /// </summary>
        private int mCurrentEditingId;
        /// <summary>
        /// Chooses personal or global scope for the name, employee and location fields of the saved
        /// update.
        /// </summary>
        private bool mEditingForCurrentEmployee;


        /// <summary>
        /// AvailableWidgetTypes gets only the types this display kind supports, device or admin.
        /// Their names come from the enum's type converter in the current UI culture. All commands
        /// share the CanExecuteEdits gate.
        /// </summary>
        public WidgetManagerVM(IDisplayManagerInfo info, int? currentLocationOverrideId = null)
        {
            mInfo = info;

            mCurrentLocationIdOverride = currentLocationOverrideId;

            IsPortraitMode = GuiTypesExtensions.DisplayIsPortraitMode(info.GuiType);

            bool isDevice = GuiTypesExtensions.IsDevice(info.GuiType);

            TypeConverter widgetTypeConverter = TypeDescriptor.GetConverter(typeof(DashboardWidgetTypes));

            foreach (DashboardWidgetTypes widgetType in Enum.GetValues(typeof(DashboardWidgetTypes)).Cast<DashboardWidgetTypes>())
            {
                // C# precedence groups this as (device and device-supported) or (not device and
                // admin-supported).
                if (isDevice && widgetType.IsDeviceSupported() ||
                    !isDevice && widgetType.IsAdminSupported())
                {
                    // Storing the enum's int value lets NewWidgetCommand cast its parameter
                    // straight back to DashboardWidgetTypes.
                    AvailableWidgetTypes.Add(new NameId((int)widgetType, widgetTypeConverter.ConvertToString(null, CultureInfo.CurrentUICulture, widgetType)));
                }
            }

            SaveCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.WidgetManagerVM_SaveCommand_Execute,
                HandlerType.DisplayOverlay_Background, true)
            {
                ExecuteDelegate = unused => SaveCommandExecute(),
                CanExecuteDelegate = unused => CanExecuteEdits(),
            };
            ClearCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.WidgetManagerVM_ClearCommand_Execute,
                HandlerType.DisplayOverlay_Background, true)
            {
                ExecuteDelegate = unused => ClearCommandExecute(),
                CanExecuteDelegate = unused => CanExecuteEdits(),
            };
            NewWidgetCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.WidgetManagerVM_NewWidgetCommand_Execute,
                HandlerType.DisplayOverlay_Background, true)
            {
                ExecuteDelegate = x => NewWidgetCommandExecute((int)x),
                CanExecuteDelegate = unused => CanExecuteEdits(),
            };

            DeleteWidgetCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.WidgetManagerVM_DeleteWidgetCommand_Execute,
                HandlerType.DisplayOverlay_Background, true)
            {
                ExecuteDelegate = x => DeleteWidgetCommandExecute(x),
                CanExecuteDelegate = unused => CanExecuteEdits(),
            };

            CustomWidgets = new ObservableCollectionRange<CustomDashboardWidget>();

            // The final true keeps a strong reference to each handler. The event aggregator
            // therefore keeps this object alive until Dispose unsubscribes. Handlers run on a
            // background thread.
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(OnEmployeeUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Subscribe(OnStatusTypeUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Subscribe(OnCustomizationsRefreshed, ThreadOption.BackgroundThread, true);

            // Loading runs off the calling thread, so CustomWidgets stays empty until it
            // completes.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => LoadWidgets());
        }

        private void OnCustomizationsRefreshed(object o)
        {
            // Skipping while an edit is pending keeps stored customizations from overwriting the
            // user's unsaved layout.
            if (IsChanged)
                return;

            Log.Write("Customizations refreshed ... reloading widgets");

            LoadWidgets();

        }

        /// <summary>
        /// With no list given, this loads the effective dashboard for this GUI type. Each
        /// definition is logged and rebuilt for display. The collection is then replaced in one
        /// ClearAndAddRange call. The forced Refresh fills the new widgets even when the tab is
        /// hidden, throttled or being edited.
        /// </summary>
        private void LoadWidgets(List<CustomDashboardWidget> customWidgets = null)
        {
            if (customWidgets == null)
                customWidgets = mInfo.CustomizationOptions.GetEffectiveDisplayDashboardWidgets(mInfo.GuiType);

            StringBuilder logMeMayBe = new StringBuilder();
            List<CustomDashboardWidget> newList = new List<CustomDashboardWidget>();
            foreach (CustomDashboardWidget widget in customWidgets)
            {
                logMeMayBe.AppendLine(widget.LogInfo());
                newList.Add(widget.BuildWidgetForDisplay(mInfo, mCurrentLocationIdOverride));
            }            
            CustomWidgets.ClearAndAddRange(newList);
            Log.Write(logMeMayBe.ToString());

            Refresh(true);
        }

        /// <summary>
        /// Every data-change handler ignores its payload and requests a full refresh. Refresh
        /// decides whether to run it now or defer it.
        /// </summary>
        private void OnStatusTypeUpdated(int obj)
        {
            Refresh();
        }

        /// <summary>
        /// The timer is cleared under mTimerLockObject, the same lock that DelayRefreshTimerStart
        /// and the timer callback use. Unsubscribing is required here because the handlers were
        /// subscribed with strong references.
        /// </summary>
        public void Dispose()
        {
            lock (mTimerLockObject)
            {
                mDelayRefreshTimer?.Dispose();
                mDelayRefreshTimer = null;
            }

            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdated);
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdated);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<StatusTypeUpdateEvent>().Unsubscribe(OnStatusTypeUpdated);
            mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Unsubscribe(OnCustomizationsRefreshed);

            foreach (CustomDashboardWidget item in CustomWidgets) { item.Widget?.Dispose(); } 
        }

        private void OnLocationUpdated(int obj)
        {
            Refresh();
        }

        private void OnEmployeeUpdated(int obj)
        {
            Refresh();
        }

        private void OnCurrentLocationUpdated(WcfLocation obj)
        {
            Refresh();
        }

        private void OnCurrentEmployeeUpdated(WcfEmployee obj)
        {
            Refresh();
        }

        private void OnToolUpdated(List<int> obj)
        {
            Refresh();
        }

        private bool mIsSelected;
        private string mEditMessage;
        /// <summary>
        /// The setter raises no property change. When the tab becomes selected and a refresh was
        /// deferred, it calls Refresh, which may defer again if the throttle or an edit is still
        /// active.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                if (mIsSelected != value)
                {
                    mIsSelected = value;
                    if (value && mDeferredRefresh)
                    {
                        Refresh();
                    }

                }
            }
            get => mIsSelected;
        }

        /// <summary>
        /// Set when a refresh was requested but skipped, and cleared when one actually runs.
        /// IsSelected and the timer callback read it to replay the skipped refresh.
        /// </summary>
        private bool mDeferredRefresh;
        private readonly object mTimerLockObject = new object();
        /// <summary>
        /// True from the start of a refresh until the timer callback clears it. Non-forced requests
        /// in that window are deferred.
        /// </summary>
        private bool mDelayRefresh;
        /// <summary>
        /// Created on first use and restarted for each throttle window.
        /// </summary>
        private Common.Timers.OneShotTimer mDelayRefreshTimer;
        /// <summary>
        /// Example on a selected tab with no edit pending: a first tool update refreshes and starts
        /// the timer. A second update before the timer fires only sets mDeferredRefresh. When the
        /// timer fires, it clears mDelayRefresh and reruns Refresh, which opens a new window.
        /// Forced calls, from LoadWidgets and from adding a widget, skip the hidden, throttled and
        /// editing checks.
        /// </summary>
        private void Refresh(bool forceRefresh = false)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (!forceRefresh)
                {
                    if (!IsSelected || mDelayRefresh || IsChanged)
                    {
                        mDeferredRefresh = true;
                        return;
                    }
                }
                if (mDelayRefresh && !forceRefresh)
                {
                    return;
                }

                // Set before the early return below, so the throttle holds even when no data is
                // loaded; the timer is started on that path too, so mDelayRefresh is cleared when
                // the window ends.
                mDelayRefresh = true;
                mDeferredRefresh = false; // I'm doing it already now, so don't need to do it later.

                // Precedence gives (default GUI type and no current employee, treated as -1) or
                // (no current location). A null location skips the load even when an override ID
                // is set.
                if (mInfo.GuiType == default(GuiTypes) && (mInfo.CurrentEmployee?.Id ?? -1) == -1 ||
                    mInfo.CurrentLocation == null)
                {
                    DelayRefreshTimerStart();
                    return;
                }

                Stopwatch timeElapsed = new Stopwatch();
                timeElapsed.Start();
                
                // One IssuedToolTempDb scope is opened for the override location or else the
                // current one. Every widget refreshes, in list order, against that same connection
                // and data.
                IssuedToolTempDb.ExecuteAction(mInfo.DbConnectionString, 
                    mCurrentLocationIdOverride ?? mInfo.CurrentLocation.Id, 
                    (dbConnection, issuedToolTempDb) =>
                {
                    foreach (var widget in CustomWidgets)
                    {
                        widget.Widget.Refresh(dbConnection, issuedToolTempDb);
                    }
                });

                timeElapsed.Stop();
                Log.Write($"Refresh took {timeElapsed.ElapsedMilliseconds} msecs");
                
                DelayRefreshTimerStart();

            }, ConditionLocations.WidgetManagerVM_Refresh, HandlerType.DisplayOverlay_Background);
        }

        /// <summary>
        /// Creates the one-shot timer once and then restarts it on every call. When it fires, it
        /// clears mDelayRefresh under the lock. If a refresh was skipped meanwhile, it calls
        /// Refresh without forcing, which still defers while the tab is hidden or being edited.
        /// </summary>
        private void DelayRefreshTimerStart()
        {
            lock (mTimerLockObject)
            {
                if (mDelayRefreshTimer == null)
                {
                    mDelayRefreshTimer = new Common.Timers.OneShotTimer(o =>
                        {
                            lock (mTimerLockObject)
                            {
                                mDelayRefresh = false;
                            }

                            if (mDeferredRefresh)
                            {
                                Refresh();
                            }
                        }
                    , 3000);
                }

                mDelayRefreshTimer.Start();
            }
        }

        public string EditMessage
        {
            get => mEditMessage;
            set
            {
                mEditMessage = value;
                OnPropertyChanged(nameof(EditMessage));
            }
        }

        public bool IsPortraitMode { get; }
        #region Commands
        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand NewWidgetCommand { get; }
        public ICommand DeleteWidgetCommand { get; }
        #endregion

        /// <summary>
        /// All four commands share this gate, so save, clear, add and delete are available only
        /// while an edit session started by ExecuteHotLink is open.
        /// </summary>
        private bool CanExecuteEdits()
        {
            return IsChanged;
        }

        /// <summary>
        /// The handler's result is compared with true, so any other result, including null, counts
        /// as failure.
        /// </summary>
        public bool SaveChanges()
        {
            return ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.WidgetManagerVM_SaveCommand_Execute, mInfo, () => { SaveCommandExecute(); return true; }
                , null) == true;
        }

        public void ClearChanges()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.WidgetManagerVM_ClearCommand_Execute, mInfo, () => ClearCommandExecute()
                , null);
        }

        /// <summary>
        /// Discards edits by reloading the effective stored dashboard. The forced refresh runs
        /// before IsChanged is cleared. mCurrentEditingId and the personal or global scope are left
        /// unchanged.
        /// </summary>
        private void ClearCommandExecute()
        {
            LoadWidgets();

            IsChanged = false;
        }


        /// <summary>
        /// Validation throws ToolControlValidationException with all errors before anything is
        /// sent. A personal customization carries the current employee ID and no location. A global
        /// one carries no employee and the root location ID. Both are marked IsSetDefault, and
        /// their widgets are serialized into the customization.
        /// </summary>
        private void SaveCommandExecute()
        {
            CustomizationTypes customizationType = mInfo.GuiType.GetDashBoardCustomizationType();

            List<CustomDashboardWidget> updatedWidgetList = CustomWidgets.ToList();

            List<ValidationError> errors = CustomDashboardWidget.Validate(updatedWidgetList, customizationType);
            if (errors.Count > 0)
            {
                throw new ToolControlValidationException(ConditionLocations.WidgetManagerVM_SaveCommand_Execute, errors);
            }

            WcfCustomizationUpdate update = new WcfCustomizationUpdate
            {
                Customization = new WcfCustomization(mCurrentEditingId,
                    mEditingForCurrentEmployee ? GUIStrings.Personal : GUIStrings.Global,
                    customizationType,
                    mEditingForCurrentEmployee ? mInfo.CurrentEmployee.Id : (int?)null,
                    CustomizationManager.SerializeCustomDashboard(updatedWidgetList)),
                Delete = false,
                EmployeeId = mEditingForCurrentEmployee ? mInfo.CurrentEmployee.Id : (int?)null,
                LocationId = mEditingForCurrentEmployee ? (int?)null : ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID,
                IsSetDefault = true,
            };

            // If this throws, IsChanged and mCurrentEditingId keep their values, so the session
            // stays open and the save can be retried.
            new CustomizationGuiUpdater(update).SendUpdateToService(mInfo);

            IsChanged = false;

            mCurrentEditingId = -1;

            // Publishing -1 signals that the saved customization's ID is not known here.
            mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Publish(-1);
        }
        /// <summary>
        /// The widget limit is the dashboard height times its width for this customization type.
        /// For example, height 4 and width 3 allow 12 widgets, so adding a thirteenth throws a
        /// validation error that carries 12.
        /// </summary>
        private void NewWidgetCommandExecute(int x)
        {
            CustomizationTypes customizationType = mInfo.GuiType.GetDashBoardCustomizationType();

            int maxAllowed = CustomDashboardWidget.MaxDashboardHeight(customizationType) * CustomDashboardWidget.MaxDashboardWidth(customizationType);
            if (CustomWidgets.Count >= maxAllowed)
            {
                throw new ToolControlValidationException(ConditionLocations.WidgetManagerVM_NewWidgetCommand_Execute,
                    new List<ValidationError>{new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember,
                        maxAllowed.ToString())});
            }

            DashboardWidgetTypes widgetType = (DashboardWidgetTypes)x;

            CustomDashboardWidget widgetWrapper = new CustomDashboardWidget(widgetType, 0, 0, 2, 2);

            // A type that needs configuration is added only after its configuration callback
            // reports success. Any other type is built, added and refreshed at once.
            if (DashboardWidgetFactory.NewWidgetRequiresConfiguration(widgetType))
            {
                AbstractDashboardWidget innerWidget = DashboardWidgetFactory.CustomWidgetFactory(widgetType, mInfo, mCurrentLocationIdOverride, 0);
                innerWidget.LaunchConfiguration(mEditingForCurrentEmployee,
                    success => OnNewWidgetCompleted(widgetWrapper, innerWidget, success));
            }
            else
            {
                CustomWidgets.Add(widgetWrapper.BuildWidgetForDisplay(mInfo, mCurrentLocationIdOverride));

                Refresh(true);
            }
        }

        /// <summary>
        /// Copying ConfigId before building makes the display widget use the configuration just
        /// chosen. A failed configuration or a null argument adds nothing.
        /// </summary>
        private void OnNewWidgetCompleted(CustomDashboardWidget customWidgetWrapper, AbstractDashboardWidget innerWidget, bool success)
        {
            if (customWidgetWrapper != null && innerWidget != null && success)
            {
                customWidgetWrapper.ConfigId = innerWidget.ConfigId;

                CustomWidgets.Add(customWidgetWrapper.BuildWidgetForDisplay(mInfo, mCurrentLocationIdOverride));

                Refresh(true);
            }
        }

        /// <summary>
        /// Parameters that are not a CustomDashboardWidget are ignored. The widget is removed
        /// before it is disposed, so later refreshes no longer reach it.
        /// </summary>
        private void DeleteWidgetCommandExecute(object item)
        {
            if (item is CustomDashboardWidget widget)
            {
                CustomWidgets.Remove(widget);
                widget.Widget.Dispose();
            }
        }


        
    }
}
