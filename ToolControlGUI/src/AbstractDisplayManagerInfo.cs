using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading;
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlGUI.Employees;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.UserDefinedFields;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI
{
    /// <summary>
    /// The display manager info a program keeps for its screens (the admin client's Mediator
    /// derives from it): the event manager, the error handler, the overlay stack, the local
    /// database, the service connection, the employee logged in and the current location. It has no
    /// event log info and no device tool list.
    /// </summary>
    public abstract class AbstractDisplayManagerInfo : NotifyPropertyChangedBase, IDisplayManagerInfo, IDisposable
    {
        /// <summary>
        /// The language used while no employee (or one without a language) is logged in.
        /// </summary>
        protected Languages mDefaultLanguage;
        private Languages mSelectedLanguage;
        private WcfEmployee mCurrentEmployee = EmployeeDefaults.EmployeeLocked;
        private WcfLocation mCurrentLocation;

        /// <summary>
        /// The database may still be empty here (the service's sync fills it and refreshes the
        /// field cache), so the user defined field cache is not read yet.
        /// </summary>
        protected AbstractDisplayManagerInfo(GuiTypes guiType, DbConnectionStringBuilder dbConnectionString, Mutex programMutex, bool customerApiEnabled)
        {
            this.GuiType = guiType;
            this.DbConnectionString = dbConnectionString;
            this.ProgramMutex = programMutex;
            this.CustomerApiEnabled = customerApiEnabled;
            this.ErrorHandlerFactory = new ErrorHandlerFactory(this);
            this.Overlay = new OverlayManager(this.EventManager, guiType);
            // The local database is synced without the customizations, so they come from the
            // service (the device's Mediator reads its own database).
            this.CustomizationOptions = new CustomizationManager(this, CustomizationManager.RefreshOptions.Service);
            this.UserDefinedFieldCache = new UserDefinedFieldCacheManager(this, true);
            Log.LogRolloverEvent += this.OnLogRollover;
        }

        /// <summary>
        /// The program's instance mutex; null when another instance holds it.
        /// </summary>
        public Mutex ProgramMutex { get; }

        public IEventAggregator EventManager { get; } = new EventAggregator();
        public IErrorHandlerFactory ErrorHandlerFactory { get; }
        public OverlayManager Overlay { get; }

        /// <summary>
        /// Null until the service is connected, and again after its channel closed or faulted.
        /// </summary>
        public IAdminClientService ServiceInterface { get; set; }
        public IFileStreamService StreamInterface { get; set; }
        public WcfServiceInfo ServiceInfo { get; set; }

        public DbConnectionStringBuilder DbConnectionString { get; }
        public GuiTypes GuiType { get; }
        public bool CustomerApiEnabled { get; }
        public EventLogInfo EventInfo => null;
        public string SystemIdentifier => Environment.MachineName;
        public IAbstractToolInventoryListVM ToolListManager => null;
        public List<PrinterConfig> Printers { get; } = new List<PrinterConfig>();
        public CustomizationManager CustomizationOptions { get; }
        public UserDefinedFieldCacheManager UserDefinedFieldCache { get; }
        public EmployeeIdCardVM CurrentEmployeeIdCardVM { get; protected set; }

        public WcfEmployee CurrentEmployee
        {
            get => this.mCurrentEmployee;
            private set
            {
                this.mCurrentEmployee = value;
                this.OnPropertyChanged(nameof(this.CurrentEmployee));
                this.OnPropertyChanged(nameof(this.IsEmployeeLoggedIn));
            }
        }

        /// <summary>
        /// The locked placeholder employee counts as logged out, and so does null.
        /// </summary>
        public bool IsEmployeeLoggedIn => this.CurrentEmployee != null && this.CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id;

        public WcfLocation CurrentLocation
        {
            get => this.mCurrentLocation;
            private set
            {
                this.mCurrentLocation = value;
                this.OnPropertyChanged(nameof(this.CurrentLocation));
            }
        }

        /// <summary>
        /// A new language is put into effect on the UI thread and announced.
        /// </summary>
        public Languages SelectedLanguage
        {
            get => this.mSelectedLanguage;
            protected set
            {
                if (this.mSelectedLanguage != value)
                {
                    this.mSelectedLanguage = value;
                    Log.Write($"Changing selected language to {value}");
                    ThreadHelper.SetGuiCulture(value);
                    this.EventManager.GetEvent<CultureChangedEvent>().Publish(value);
                    this.OnPropertyChanged(nameof(this.SelectedLanguage));
                }
            }
        }

        public bool IsOverlayShowing(AbstractOverlayVM ignoredOverlay = null) => this.Overlay?.IsOverlayShowing(ignoredOverlay) == true;

        /// <summary>
        /// Logs an employee in (or, given the locked placeholder, out): the id card, the language
        /// (the employee's, else the default) and the customizations follow, then the change is
        /// announced.
        /// </summary>
        public void SetCurrentEmployee(WcfEmployee employee)
        {
            this.CurrentEmployee = employee;
            this.CurrentEmployeeIdCardVM?.ChangeSelection(employee);
            this.SelectedLanguage = employee?.Language ?? this.mDefaultLanguage;
            this.CustomizationOptions.Refresh();
            this.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(employee);
        }

        public void SetCurrentLocation(WcfLocation location)
        {
            this.CurrentLocation = location;
            this.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Publish(location);
        }

        public virtual void Dispose()
        {
            Log.LogRolloverEvent -= this.OnLogRollover;
            this.Overlay.Dispose();
            this.CustomizationOptions.Dispose();
            this.UserDefinedFieldCache.Dispose();
            this.ProgramMutex?.Dispose();
            Log.Flush();
        }

        /// <summary>
        /// What a new log file starts with; a program adds its own lines.
        /// </summary>
        protected virtual void AddLogRolloverDetails(StringBuilder logInfo)
        {
            logInfo.AppendLine(LogExtensions.CommonIdInfoString);
            logInfo.AppendLine($"Service {(this.ServiceInterface != null ? "CONNECTED" : "NOT CONNECTED")} {this.ServiceInfo?.LogInfo()}");
            logInfo.AppendLine($"CurrentEmployee: {this.CurrentEmployee?.Id.ToString() ?? "(null)"}  {this.CurrentEmployee?.DisplayName}");
            logInfo.AppendLine($"CurrentLocation: {this.CurrentLocation?.Id.ToString() ?? "(null)"}  {this.CurrentLocation?.Name}");
        }

        private void OnLogRollover()
        {
            var logInfo = new StringBuilder();
            this.AddLogRolloverDetails(logInfo);
            Log.Write(logInfo.ToString());
        }
    }
}
