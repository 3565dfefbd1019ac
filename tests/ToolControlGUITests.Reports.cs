using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Data.Sqlite;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Employees;
using ToolControlGUI.History;
using ToolControlGUI.Printer;
using ToolControlGUI.Reports;
using ToolControlGUI.Shared;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlGUI.Tools;
using ToolControlGUI.UserDefinedFields;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ToolControlGUI's history, dashboard and subscriptions on a device database made by DbUpdater in a
    /// temporary folder: a crib and a locker under the root, hammers 100 and 101 and the
    /// deactivated 103 kept in the crib, 102 in the locker, and Ann Baker holding 101 and 102.
    /// </summary>
    public partial class ToolControlGUITests
    {
        private const int Crib = 10;
        private const int Locker = 11;
        private const int Baker = 2;

        /// <summary>
        /// The display manager the screens are given, on the device database; errors of commands
        /// are kept instead of shown, unless the test hands it the program's error handler factory.
        /// </summary>
        private class DeviceInfo : IDisplayManagerInfo, IErrorHandlerFactory
        {
            public DeviceInfo(DbConnectionStringBuilder connectionString)
            {
                DbConnectionString = connectionString;
                ErrorHandlerFactory = this;
            }

            public List<Exception> Errors { get; } = new List<Exception>();
            public IEventAggregator EventManager { get; } = new EventAggregator();
            public IErrorHandlerFactory ErrorHandlerFactory { get; set; }
            public IAdminClientService ServiceInterface { get; set; }
            public IFileStreamService StreamInterface => null;
            public DbConnectionStringBuilder DbConnectionString { get; }
            public WcfEmployee CurrentEmployee { get; set; } = new WcfEmployee { Id = Baker };
            public WcfLocation CurrentLocation { get; set; } = new WcfLocation(LocationTypes.ToolCrib) { Id = Crib, Name = "Crib" };
            public WcfServiceInfo ServiceInfo => null;
            public Languages SelectedLanguage => Languages.English;
            public EventLogInfo EventInfo { get; set; }
            public GuiTypes GuiType { get; set; } = GuiTypes.ToolCrib;
            public bool IsEmployeeLoggedIn => true;
            public EmployeeIdCardVM CurrentEmployeeIdCardVM => null;
            public bool CustomerApiEnabled => false;
            public List<PrinterConfig> Printers { get; set; }
            public CustomizationManager CustomizationOptions => null;
            public bool IsOverlayShowing(AbstractOverlayVM ignoredOverlay = null) => false;
            public string SystemIdentifier => "Device";
            public IAbstractToolInventoryListVM ToolListManager => null;
            public UserDefinedFieldCacheManager UserDefinedFieldCache => null;

            public void Invoke(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
            {
                try
                {
                    theAction();
                }
                catch (Exception e)
                {
                    Errors.Add(e);
                }
            }

            public Action Get(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => () => Invoke(theAction, location);
            public Action<T> Get<T>(Action<T> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => x => Invoke(() => theAction(x), location);
            public Action<T1, T2> Get<T1, T2>(Action<T1, T2> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => (x1, x2) => Invoke(() => theAction(x1, x2), location);
        }

        internal static SqliteConnectionStringBuilder DeviceDbWithStoredTools()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ToolControlGUITests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            var connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, "Device.db"), Pooling = false };
            new DbUpdater(connectionString, false).DbUpdate();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                foreach (var (id, name) in new[] { (Crib, "Crib"), (Locker, "Locker") })
                {
                    new LocationDb(connection).Add(new WcfLocation(LocationTypes.ToolCrib) { Id = id, Name = name });
                    new LocationTreeDb(connection).Add(new WcfIdRelation { Id1 = EventLog.ROOT_LOCATION_ID, Id2 = id });
                }
                new EmployeeDb(connection, false).Add(new WcfEmployee { Id = Baker, LastName = "Baker", FirstName = "Ann", DisplayName = "Ann Baker", HomeLocationId = EventLog.ROOT_LOCATION_ID });
                new MasterToolDb(connection, false).Add(new WcfMasterTool { Id = 5, PartNumber = "HM-1", Description = "Hammer", IssueBehavior = IssueBehavior.Durable });
                var tools = new ToolsDb(connection);
                tools.Add(new WcfTool(5, 0, Crib, Crib, id: 100));
                tools.Add(new WcfTool(5, 0, Crib, Crib, id: 101));
                tools.Add(new WcfTool(5, 0, Locker, Locker, id: 102));
                tools.Add(new WcfTool(5, 0, Crib, Crib, id: 103) { Deactivated = true });
                foreach (int toolId in new[] { 101, 102 })
                {
                    new IssuedToolDb(connection).Add(new WcfIssuedTool { ToolId = toolId, LoggingToolId = toolId, EmployeeId = Baker, IssuedTime = new DateTime(2024, 5, 1, 14, 30, 0), Quantity = 1 });
                }
            }
            return connectionString;
        }

        /// <summary>
        /// Runs the test part in the culture the screens are set to, here English (United States).
        /// </summary>
        private static void InEnglish(Action test)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                test();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        // ---- reports ----

        [Fact]
        public void ReportsListOffersThisVersionsKindsAndSavedReportsEachRunLocallyOrByTheService()
        {
            var connectionString = DeviceDbWithStoredTools();
            var info = new DeviceInfo(connectionString) { GuiType = GuiTypes.AdminClient };
            List<ReportSelection> offered;
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new ReportDb(connection).Add(new WcfReport(500, "Crib tools", "Tools kept in the crib", ReportTypes.ToolInventory, Baker, "<saved/>"));
                // as the reports screen lists them (its manager is made without its WPF views)
                var manager = (ReportsManager)FormatterServices.GetUninitializedObject(typeof(ReportsManager));
                typeof(AbstractAdminDisplayManager).GetField("mInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, info);
                MethodInfo getAll = typeof(ReportsManager).GetMethod("GetAllVisibleToCurrentEmployee", BindingFlags.NonPublic | BindingFlags.Instance);
                offered = ((List<IScreenObject>)getAll.Invoke(manager, new object[] { connection })).Cast<ReportSelection>().ToList();
            }

            Assert.Equal(14, offered.Count);
            Assert.Equal("Crib tools", offered.Single(r => !r.IsBuiltInReport).Name);
            // each kind has its permission; the kinds made of event logs and the tools in process
            // are the service's
            Assert.All(offered, r => r.ReportType.GetRequiredPermission());
            Assert.Equal(new[] { ReportTypes.AccessSummary, ReportTypes.DeviceAccess, ReportTypes.EventHistory, ReportTypes.ToolsInProcess, ReportTypes.ToolUsage },
                offered.Where(r => r.IsBuiltInReport && !ReportDataDownloadVM.RequestSupportsLocalDbAccess(r.ReportType, info.GuiType, false)).Select(r => r.ReportType).OrderBy(t => t.ToString()).ToArray());
        }

        [Fact]
        public void ReportRowsWithAnEmptyStatusCellStillOfferTheirHotLinks()
        {
            // a tool row with a status and a personal tool row without one, as a report's grid
            // holds them
            var table = new DataTable();
            table.Columns.Add(EnumStrings.ReportHeadersEnum_ToolID, typeof(int));
            table.Columns.Add(EnumStrings.ReportHeadersEnum_PersonalToolsID, typeof(int));
            table.Columns.Add(EnumStrings.ReportHeadersEnum_ToolStatusId, typeof(int));
            table.Rows.Add(100, DBNull.Value, 3);
            table.Rows.Add(DBNull.Value, 7, DBNull.Value);

            List<HotLinkOption> options = new ReportRowDataHotLinkListProvider(table.DefaultView.Cast<DataRowView>().ToList()).GetHotLinkOptions(false);

            Assert.Equal(new[] { (HotLinkObjectTypes.Tool, 100, 3) },
                options.Where(o => o.GroupMenuType == HotLinkMenuGroupTypes.ClearStatus).Select(o => (o.ObjectType, o.Id, o.SubId)));
            Assert.Contains(options, o => o.GroupMenuType == HotLinkMenuGroupTypes.DeliverTo && o.ObjectType == HotLinkObjectTypes.PersonalTool && o.Id == 7);
        }

        // ---- history ----

        [Fact]
        public void HistoryFilterPickedInItsEditorSelectsTheStoredEventsOfItsLocationOrTool()
        {
            var connectionString = DeviceDbWithStoredTools();
            WcfEventLog Issue(int toolId, int locationId, DateTime time) => new WcfEventLog
            {
                EventTime = time, Action = LogActions.Issuance, ToolId = toolId, LocationSourceID = locationId,
                EmployeeId = Baker, DataType = EventLogDataTypes.Tools,
            };
            // as the device stores the events it logs
            new EventLogGuiUpdater(new List<WcfEventLog>
            {
                Issue(101, Crib, new DateTime(2024, 5, 1, 14, 30, 0)),
                Issue(102, Locker, new DateTime(2024, 5, 1, 15, 0, 0)),
                Issue(101, Crib, new DateTime(2024, 3, 1, 9, 0, 0)),
            }).ManageUpdate(new LogInfo(connectionString), null, true);

            var info = new DeviceInfo(connectionString);
            var normal = new WcfDbEventStreamRequest(new DateTime(2024, 4, 24), new DateTime(2024, 5, 1), Crib);
            var forensics = new WcfDbEventStreamRequest(new DateTime(2024, 4, 24), new DateTime(2024, 5, 1), EventLogDataTypes.Tools, 101);
            List<EventDisplay> Pick(int choice, DateTime start)
            {
                WcfDbEventStreamRequest picked = null;
                var editor = new HistoryFilterEditorVM(info, normal, forensics, r => picked = r) { SelectedChoiceIndex = choice, StartDate = start, EndDate = new DateTime(2024, 5, 2) };
                editor.AcceptCommand.Execute(null);
                // as the history screen takes the device's events through its filter
                using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
                {
                    connection.Open();
                    var eventLogDb = new EventLogDb(connection, false);
                    return eventLogDb.GetByTimeRange(new DateTime(2000, 1, 1), new DateTime(2100, 1, 1))
                        .Select(e => eventLogDb.ConvertWcfEventToDisplayEvent(e, picked, TypeDescriptor.GetConverter(typeof(LogActions))))
                        .Where(d => d != null).OrderByDescending(d => d.EventTime).ToList();
                }
            }

            // the event texts are in the language of the screens, as the program sets it
            InEnglish(() =>
            {
                // the crib's events of the dates picked, not the locker's
                var crib = Pick(0, new DateTime(2024, 4, 24));
                Assert.Equal(new int?[] { 101 }, crib.Select(e => e.ToolID));
                Assert.Equal("HM-1", crib[0].PartNumber);
                Assert.Equal("Ann Baker", crib[0].EmployeeName);
                Assert.Equal("Crib", crib[0].LocationSourceName);
                // the tool's events, back to the earlier start picked
                Assert.Equal(new[] { new DateTime(2024, 5, 1, 14, 30, 0), new DateTime(2024, 3, 1, 9, 0, 0) }, Pick(1, new DateTime(2024, 2, 1)).Select(e => e.EventTime));
            });
            // the requests handed in stay as they were
            Assert.Equal(new DateTime(2024, 4, 24), normal.StartTime);
        }

        // ---- dashboard ----

        [Fact]
        public void SystemStatusWidgetCountsTheStoredToolsOfItsLocationAndOfTheSystem()
        {
            var connectionString = DeviceDbWithStoredTools();
            var widget = (SystemStatusWidgetVM)DashboardWidgetFactory.CustomWidgetFactory(DashboardWidgetTypes.SystemStatus, new DeviceInfo(connectionString), Crib, 0);

            // as the widget manager refreshes its widgets
            IssuedToolTempDb.ExecuteAction(connectionString, Crib, (connection, issuedToolTemp) => widget.Refresh(connection, issuedToolTemp));

            Assert.Equal(1, widget.FilteredStatus.ToolsIssued);
            Assert.Equal(1, widget.FilteredStatus.UsersWithIssued);
            Assert.Equal(2, widget.FilteredStatus.ToolsManaged);
            Assert.Equal(2, widget.SystemStatus.ToolsIssued);
            Assert.Equal(1, widget.SystemStatus.UsersWithIssued);
            Assert.Equal(3, widget.SystemStatus.ToolsManaged);
        }

        [Fact]
        public void AdminDashboardOffersOnlyTheWidgetsTheFactoryMakes()
        {
            // as the widget manager lists them for the admin client
            var offered = Enum.GetValues(typeof(DashboardWidgetTypes)).Cast<DashboardWidgetTypes>().Where(t => t.IsAdminSupported()).ToList();

            // adding one first asks the factory's side whether it needs configuring, which throws
            // for a type the factory does not make
            Assert.Equal(new[] { DashboardWidgetTypes.CustomReport }, offered.Where(t => t.NewWidgetRequiresConfiguration()).ToArray());
            Assert.Equal(8, offered.Count);
        }

        [Fact]
        public void DefaultDashboardsHoldOnlyTheWidgetsTheFactoryMakes()
        {
            // what a dashboard with no saved layout loads, each widget then built by the factory
            foreach (var guiType in new[] { GuiTypes.AdminClient, GuiTypes.ToolCrib, GuiTypes.Portal })
            {
                var widgets = CustomizationManager.DefaultDashboardWidgets(guiType);
                Assert.NotEmpty(widgets);
                Assert.All(widgets, w => w.WidgetType.NewWidgetRequiresConfiguration());
            }
        }

        // ---- subscriptions ----

        [Fact]
        public void ScheduledReportIsStoredShownAndNextSentAsItsScheduleSays()
        {
            var connectionString = DeviceDbWithStoredTools();
            InEnglish(() =>
            {
                // Mondays and Fridays at 17:00 UTC to Ann Baker, as the schedule overlay makes it
                var schedule = new WcfScheduledReport
                {
                    Id = -1, LocationId = Crib, Description = "Weekly", ReportStandardId = ReportTypes.ToolInventory, AttachmentType = ReportAttachmentTypes.Csv,
                    DestEmployeeId = Baker, Language = Languages.English, DateTimeFormat = "en-US", TimeZoneId = TimeZoneInfo.Utc.Id,
                    TimeOfDayMinutes = 17 * 60, DayOfWeek = (int)(DaysOfWeek.Monday | DaysOfWeek.Friday),
                };
                var updater = new ScheduledReportGuiUpdater(schedule);
                updater.ValidateUpdate(connectionString);
                updater.ManageUpdate(new LogInfo(connectionString, Baker, DateTime.UtcNow), null);

                ScheduledReportDisplay display;
                using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
                {
                    connection.Open();
                    // as the employee's subscriptions list them
                    display = new WcfScheduledReportGetter(connection).FilterByReceivingEmployeeId(Baker).Select(r => new ScheduledReportDisplay(r, connection)).Single();
                }

                Assert.Equal("Crib", display.Location);
                Assert.Equal("Ann Baker", display.DestEmployee);
                Assert.Equal("Mon Fri  5:00 PM " + TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Utc.Id).StandardName, display.TimePretty);
                // on Wednesday 1 May 2024 the next is Friday; on a Monday before five, that Monday
                Assert.Equal(new DateTime(2024, 5, 3, 17, 0, 0), display.OriginalReport.GetNextScheduledTime(new DateTime(2024, 5, 1, 12, 0, 0)));
                Assert.Equal(new DateTime(2024, 5, 6, 17, 0, 0), display.OriginalReport.GetNextScheduledTime(new DateTime(2024, 5, 6, 16, 59, 0)));
            });
        }
    }
}
