/*
 * Edits the record of a tool that has been issued: who holds it, when it was issued (entered in a
 * chosen time zone), and its work location and work order. The constructor loads the employees the
 * current user may pick from and seeds every field from the issued record. Editing the work
 * location goes through WorkLocationSelectManager, which reports back through
 * OnWorkLocationSelectComplete. Finishing converts the chosen date and time to UTC, checks it, and
 * writes every selection back through the tool's IssuedToolUpdate.
 */
namespace ToolControlGUI.Tools.IssuedTools
{
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;
    using ToolControlDatabase;
    using ToolControlDatabase.DisplayClasses;
    using ToolControlDatabase.Getters;
    using ToolControlDatabase.Update;
    using ToolControlGUI.Locations.WorkLocations;
    using ToolControlGUI.Shared;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public class IssuedToolEditVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IDisplayManagerInfo mInfo;

        private readonly ToolDisplay mTool;

        /// <summary>
        /// Gates both EditWorkLocationCommand and the finish command. The constructor sets it to
        /// true.
        /// </summary>
        private bool mCanEditInfo;

        private WcfEmployee mSelectedEmployee;

        private DateTime mSelectedDate;

        private TimeSpan mSelectedTimeOfDay;

        private TimeZoneInfo mSelectedTimeZone;

        private WcfLocation mSelectedLocation;

        private WcfLocationGeneric mSelectedWorkLocationGeneric;

        private string mSelectedWorkOrder;

        private string mSelectedWorkLocationInfoString;

        public ToolControlSystem.DisplayClasses.IssuedToolDisplay IssuedTool
        {
            get { return this.mTool.IssuedTool; }
        }

        public bool CanEditInfo
        {
            get
            {
                return this.mCanEditInfo;
            }

            set
            {
                // Raises the change notice only when the value really changes, so the bound
                // commands are not re-queried for nothing.
                if (this.mCanEditInfo != value)
                {
                    this.mCanEditInfo = value;
                    this.OnPropertyChanged("CanEditInfo");
                }
            }
        }

        public IssuedToolEditVM(IDisplayManagerInfo info, ToolDisplay tool)
            : base(GUIStrings.Issued, info, HelpMenuKey.Undefined, false)
        {
            this.mInfo = info;
            this.mTool = tool;
            this.CanEditInfo = true;
            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var employeeDb = new EmployeeDb(conn, false);
                var locationTreeDb = new LocationTreeDb(conn);
                List<WcfEmployee> allEmployees = employeeDb.GetListOfAll();
                // Active employees are grouped by home location, and a whole group is kept only if
                // the current employee passes PermissionCheck for that location.
                var locations = allEmployees
                    .Where(e => !e.Deactivated)
                    .GroupBy(x => x.HomeLocationId);
                var displayEmployees = new List<WcfEmployee>();
                foreach (var group in locations)
                {
                    bool hasPermission = locationTreeDb.PermissionCheck(this.mInfo.CurrentEmployee.Id, group.Key, Permissions.NoPermission);
                    if (hasPermission)
                    {
                        foreach (var employee in group)
                        {
                            displayEmployees.Add(employee);
                        }
                    }
                }

                // The tool's current holder is added if the permission filter left it out, so the
                // combo box can always show the existing assignment.
                this.SelectedEmployee = displayEmployees.FirstOrDefault(e => e.Id == this.IssuedTool.Employee.Id);
                if (this.SelectedEmployee == null)
                {
                    displayEmployees.Add(this.IssuedTool.Employee);
                    this.SelectedEmployee = this.IssuedTool.Employee;
                }

                // The holder id stored on the issued record may differ from IssuedTool.Employee.
                // When it is set (not -1) and still missing, it is looked up in allEmployees,
                // which still contains deactivated employees. Nothing is added if no employee has
                // that id.
                if (this.IssuedTool.IssuedTool.EmployeeId != -1 && !displayEmployees.Any(e => e.Id == this.IssuedTool.IssuedTool.EmployeeId))
                {
                    WcfEmployee recordEmployee = allEmployees.FirstOrDefault(e => e.Id == this.IssuedTool.IssuedTool.EmployeeId);
                    if (recordEmployee != null)
                    {
                        displayEmployees.Add(recordEmployee);
                    }
                }

                // Sorted by DisplayName for the picker. The list is built once and not refreshed
                // later in this class.
                this.Employees = displayEmployees.OrderBy(e => e.DisplayName).ToList();
            }

            this.SystemTimeZones = TimeZoneInfo.GetSystemTimeZones();
            this.SelectedTimeZone = TimeZoneInfo.Local;
            // IssuedTime is taken as UTC and shown in the local zone, split into date and time of
            // day so each can be edited on its own.
            var selectedDateTime = TimeZoneInfo.ConvertTimeFromUtc(this.IssuedTool.IssuedTime, this.SelectedTimeZone);
            this.SelectedDate = selectedDateTime.Date;
            this.SelectedTimeOfDay = selectedDateTime.TimeOfDay;
            this.SelectedLocation = this.IssuedTool.Location;
            this.SelectedWorkLocationGeneric = this.IssuedTool.LocationGeneric;
            this.SelectedWorkOrder = this.IssuedTool.IssuedTool.WorkOrder;
            // The command is only enabled while CanEditInfo is true.
            this.EditWorkLocationCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.DisplayOverlay_Background,
                HandlerType.DisplayOverlay_Background,
                true)
            {
                CanExecuteDelegate = x => this.CanEditInfo,
                ExecuteDelegate = x => this.EditWorkLocationCommandExecute()
            };
        }

        public List<WcfEmployee> Employees { get; }

        public WcfEmployee SelectedEmployee
        {
            get
            {
                return this.mSelectedEmployee;
            }

            set
            {
                this.mSelectedEmployee = value;
                this.OnPropertyChanged("SelectedEmployee");
            }
        }

        public DateTime SelectedDate
        {
            get
            {
                return this.mSelectedDate;
            }

            set
            {
                this.mSelectedDate = value;
                this.OnPropertyChanged("SelectedDate");
            }
        }

        public TimeSpan SelectedTimeOfDay
        {
            get
            {
                return this.mSelectedTimeOfDay;
            }

            set
            {
                // Skips the change notice when the new time has the same total minutes as the
                // current one.
                if (value.TotalMinutes != this.mSelectedTimeOfDay.TotalMinutes)
                {
                    this.mSelectedTimeOfDay = value;
                    this.OnPropertyChanged("SelectedTimeOfDay");
                }
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> SystemTimeZones { get; }

        public TimeZoneInfo SelectedTimeZone
        {
            get
            {
                return this.mSelectedTimeZone;
            }

            set
            {
                if (this.mSelectedTimeZone != value)
                {
                    this.mSelectedTimeZone = value;
                    this.OnPropertyChanged("SelectedTimeZone");
                }
            }
        }

        /// <summary>
        /// Joins SelectedDate and SelectedTimeOfDay into one wall-clock value and converts it from
        /// mSelectedTimeZone to UTC. For example, 14:30:00 in a zone at UTC+1 becomes 13:30:00 UTC.
        /// It returns null when the result lies in the future, is not after the fixed lower bound,
        /// or the conversion throws. A wall-clock time that does not exist in the zone, such as one
        /// skipped by a daylight-saving change, makes ConvertTimeToUtc throw.
        /// </summary>
        private DateTime? GetSelectedDateTimeUtc()
        {
            DateTime? ret = null;
            try
            {
                // Both parts are formatted with the invariant culture and parsed back with a
                // matching exact pattern, so the user's regional settings cannot change how the
                // combined value is read.
                string date = this.SelectedDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string time = this.SelectedTimeOfDay.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                DateTime parsedTime = System.TimeZoneInfo.ConvertTimeToUtc(DateTime.ParseExact(date + " " + time, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture), this.mSelectedTimeZone);
                if (parsedTime <= DateTime.UtcNow && parsedTime > new DateTime(2000, 1, 1))
                {
                    ret = parsedTime;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return ret;
        }

        public WcfLocation SelectedLocation
        {
            get
            {
                return this.mSelectedLocation;
            }

            private set
            {
                this.mSelectedLocation = value;
                this.OnPropertyChanged("SelectedLocation");
            }
        }

        public WcfLocationGeneric SelectedWorkLocationGeneric
        {
            get
            {
                return this.mSelectedWorkLocationGeneric;
            }

            private set
            {
                this.mSelectedWorkLocationGeneric = value;
                this.OnPropertyChanged("SelectedWorkLocationGeneric");
            }
        }

        public string SelectedWorkOrder
        {
            get
            {
                return this.mSelectedWorkOrder;
            }

            private set
            {
                this.mSelectedWorkOrder = value;
                this.OnPropertyChanged("SelectedWorkOrder");
            }
        }

        /// <summary>
        /// The string is built lazily from the location, generic location and work order, then
        /// cached. An empty result is exposed as null.
        /// </summary>
        public string SelectedWorkLocationInfoString
        {
            get
            {
                if (this.mSelectedWorkLocationInfoString == null)
                {
                    this.mSelectedWorkLocationInfoString = ToolControlSystem.DisplayClasses.IssuedToolDisplay.FormatWorkLocationInfoString(this.SelectedLocation, this.SelectedWorkLocationGeneric, this.SelectedWorkOrder);
                }

                return this.mSelectedWorkLocationInfoString == string.Empty ? null : this.mSelectedWorkLocationInfoString;
            }

            // The value given is ignored. Any assignment clears the cache and raises the change
            // notice, so the next read rebuilds the string from the current selections.
            set
            {
                this.mSelectedWorkLocationInfoString = null;
                this.OnPropertyChanged("SelectedWorkLocationInfoString");
            }
        }

        public ICommand EditWorkLocationCommand { get; }

        public void EditWorkLocationCommandExecute()
        {
            int toolDeviceLocationId;
            int toolAdminLocationId;
            using (var conn = DalFactory.GetDbConnection(this.mInfo.DbConnectionString))
            {
                conn.Open();
                // The tool's device location comes from the database by tool id. The admin
                // ancestor is looked up from the issued record's location, or from that device
                // location when the record has none.
                toolDeviceLocationId = new WcfToolGetter(conn).GetByPrimaryKey(this.IssuedTool.IssuedTool.ToolId).DeviceLocationID;
                toolAdminLocationId = new LocationTreeDb(conn).GetAdminAncestorId(this.IssuedTool.Location?.Id ?? toolDeviceLocationId);
            }

            // Begins an asynchronous selection that ends in OnWorkLocationSelectComplete
            new WorkLocationSelectManager(this.mInfo, toolDeviceLocationId, this.mInfo.CurrentEmployee, toolAdminLocationId, this.OnWorkLocationSelectComplete, true);
        }

        /// <summary>
        /// A null employee leaves all selections unchanged. Otherwise the three work-location
        /// fields are replaced, and the info string is reset after them so it is rebuilt from the
        /// new values. The employee passed in does not change SelectedEmployee.
        /// </summary>
        private void OnWorkLocationSelectComplete(WcfEmployee employee, int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric locationGeneric, string workOrder)
        {
            if (employee != null)
            {
                this.SelectedLocation = workLocation;
                this.SelectedWorkLocationGeneric = locationGeneric;
                this.SelectedWorkOrder = workOrder;
                this.SelectedWorkLocationInfoString = null;
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            return this.CanEditInfo;
        }

        protected override void FinishCommandExecute()
        {
            // An invalid or out-of-range time shows a message and leaves the overlay open, so
            // nothing is saved. A valid one is saved together with every other selection, and only
            // then is the overlay closed.
            var date = this.GetSelectedDateTimeUtc();
            if (!date.HasValue)
            {
                var message = $"{GUIStrings.Time}: {GUIStrings.Invalid}";
                new MessageOverlayVM(message, this.mInfo).Launch();
            }
            else
            {
                this.mTool.IssuedToolUpdate(this.SelectedEmployee, date.Value, this.SelectedLocation, this.SelectedWorkLocationGeneric, this.SelectedWorkOrder);
                this.OnFinished();
            }
        }
    }
}
