using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Data.Sqlite;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlReports.Reports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ToolControlReportsNodes: the list filter of a report column and the report engine on a
    /// device database made by DbUpdater in a temporary folder. The filter's item lists are built
    /// by WPF views, which don't run here, so the filter is made as the data contract serializer
    /// makes a saved one (without a constructor) and given its selection.
    /// </summary>
    public class ToolControlReportsTests : IDisposable
    {
        private const int Crib = 10;
        private const int Locker = 11;
        private const int Baker = 2;
        private readonly string mTempDir = Path.Combine(Path.GetTempPath(), "ToolControlReportsTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try
            {
                if (Directory.Exists(mTempDir))
                {
                    Directory.Delete(mTempDir, true);
                }
            }
            catch (IOException)
            {
                // a connection still closing; the temporary folder is left behind
            }
        }

        /// <summary>
        /// A device database with a crib and a locker under the root. The crib keeps hammers 100
        /// and 101 and the deactivated 103, the locker keeps 102; Ann Baker has 101 and 102. The
        /// request asks for the crib's tool inventory.
        /// </summary>
        private WcfReportRequestData StoredTools()
        {
            Directory.CreateDirectory(mTempDir);
            var connectionString = ToolControlGUITests.DeviceDbWithStoredTools();
            return new WcfReportRequestData(ReportTypes.ToolInventory, connectionString, "en-US", TimeZoneInfo.Utc.Id, Crib, null, 0);
        }

        /// <summary>
        /// Tool ID, part number, storage location, and the employee a tool is issued to with a
        /// filter on Ann Baker that is not selected yet.
        /// </summary>
        private static ReportTreeNode InventoryNodes()
        {
            var root = new ReportTreeNode();
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolID));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.PartNumber_US));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolStorageLocation));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.EmployeeDisplayName, true, 1f,
                SavedFilter(ReportHeadersEnum.EmployeeDisplayName, new ReportFilterItem(Baker, "Ann Baker"))));
            return root;
        }

        private static ReportTreeNode Node(ReportTreeNode root, ReportHeadersEnum header)
        {
            return root.Children.Single(n => n.ColumnHeader == header);
        }
        private static ReportListFilter SavedFilter(ReportHeadersEnum column, params ReportFilterItem[] selected)
        {
            var filter = (ReportListFilter)FormatterServices.GetUninitializedObject(typeof(ReportListFilter));
            filter.FilterColumn = column;
            filter.SelectedItems = new ObservableCollectionRange<ReportFilterItem>(selected.ToList());
            return filter;
        }

        [Fact]
        public void ListFilterSelectsTheRowsOfTheChosenItems()
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeeDisplayName,
                new ReportFilterItem(2, "Baker"), new ReportFilterItem(4, "Dunn"));
            var columns = new Dictionary<ReportHeadersEnum, string> { { ReportHeadersEnum.EmployeeId, "it.EmployeeID" } };

            string sql = filter.GetSqlFilterString("ignored", "emp", columns);
            List<DbParameter> parameters = filter.GetFilterParameters("emp");

            Assert.Equal("(it.EmployeeID = @emp0 OR it.EmployeeID = @emp1)", sql);
            Assert.Equal(new object[] { 2, 4 }, parameters.Select(p => p.Value).ToArray());
            Assert.Equal("Employee = Baker, Dunn", filter.GetFilterByString("Employee"));

            using (var connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var create = connection.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE IssuedTools (ToolID int, EmployeeID int); " +
                        "INSERT INTO IssuedTools VALUES (10, 1), (11, 2), (12, 3), (13, 4), (14, 2);";
                    create.ExecuteNonQuery();
                }
                using (var select = connection.CreateCommand())
                {
                    select.CommandText = "SELECT it.ToolID FROM IssuedTools it WHERE " + sql + " ORDER BY it.ToolID";
                    parameters.ForEach(p => select.Parameters.Add(p));
                    var tools = new List<int>();
                    using (var reader = select.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tools.Add(reader.GetInt32(0));
                        }
                    }
                    Assert.Equal(new[] { 11, 13, 14 }, tools);
                }
            }
        }

        [Fact]
        public void EmptyListFilterFiltersNothing()
        {
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeeDisplayName);

            Assert.Null(filter.GetSqlFilterString("ignored", "p", new Dictionary<ReportHeadersEnum, string>()));
            Assert.Null(filter.GetFilterParameters("p"));
            Assert.Null(filter.GetFilterByString("Employee"));
        }

        [Fact]
        public void GroupFilterMatchesTheGroupsMembers()
        {
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeesDisplayName, new ReportFilterItem(3, "Night"), new ReportFilterItem(7, "Day"));

            Assert.Equal("(it.EmployeeID IN(SELECT DISTINCT EmployeeId FROM Employees_Groups WHERE GroupId IN (3,7)))",
                filter.GetSqlFilterString("ignored", "p", new Dictionary<ReportHeadersEnum, string>()));
        }

        [Fact]
        public void FilterTextKeepsTheItemsThatContainIt()
        {
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeeDisplayName);
            MethodInfo listBoxFilter = typeof(ReportListFilter).GetMethod("ReportListBoxFilter", BindingFlags.NonPublic | BindingFlags.Instance);
            var items = new[] { new ReportFilterItem(1, "Anna Baker"), new ReportFilterItem(2, "BOB bakersfield"), new ReportFilterItem(3, "Carl"), new ReportFilterItem(4, null) };

            filter.FilterText = "baker";
            List<int> shown = items.Where(i => (bool)listBoxFilter.Invoke(filter, new object[] { i })).Select(i => i.Id).ToList();
            Assert.Equal(new[] { 1, 2 }, shown);

            filter.FilterText = string.Empty;
            Assert.Equal(4, items.Count(i => (bool)listBoxFilter.Invoke(filter, new object[] { i })));
        }

        [Fact]
        public void ToolInventoryReportShowsTheChosenColumnsOfTheLocationsToolsThroughItsFilters()
        {
            WcfReportRequestData request = StoredTools();
            ReportTreeNode root = InventoryNodes();
            root.Children.Remove(Node(root, ReportHeadersEnum.ToolStorageLocation));
            AbstractReport report = new ToolInventoryReport(request, root);

            Assert.Equal(new[] { ReportHeadersEnum.ToolID, ReportHeadersEnum.PartNumber_US, ReportHeadersEnum.EmployeeDisplayName },
                report.GetReportHeaders(true, false, out string errorMessage).Select(h => h.Name).ToArray());
            Assert.Null(errorMessage);
            Assert.Equal(new[] { new[] { "100", "HM-1", null }, new[] { "101", "HM-1", "Ann Baker" } }, ReportFactory.GetReportData(request, report));

            Node(root, ReportHeadersEnum.EmployeeDisplayName).FilterSelected = true;
            Assert.Equal(new[] { new[] { "101", "HM-1", "Ann Baker" } }, ReportFactory.GetReportData(request, report));

            // the deleted column brings in the deactivated tools
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.BooleanDeleted));
            Node(root, ReportHeadersEnum.EmployeeDisplayName).FilterSelected = false;
            Assert.Equal(new[] { "False", "False", "True" }, ReportFactory.GetReportData(request, report).Select(r => r[3]));
        }

        [Fact]
        public void ToolStatusReportGivesTheStatusesOfTheLocationsToolsThroughItsStatusFilter()
        {
            WcfReportRequestData request = StoredTools();
            request.ReportType = ReportTypes.ToolStatus;
            var applied = new DateTime(2024, 5, 2, 8, 0, 0);
            using (DbConnection connection = DalFactory.GetDbConnection(request.DbConnectionString))
            {
                connection.Open();
                var statuses = new ToolStatusDb(connection);
                statuses.Add(new WcfToolStatus { ToolID = 100, StatusID = (int)ToolStatuses.OutForMaintenance, EmployeeID = Baker, DateApplied = applied });
                statuses.Add(new WcfToolStatus { ToolID = 101, StatusID = (int)ToolStatuses.Lost, DateApplied = applied });
                statuses.Add(new WcfToolStatus { ToolID = 102, StatusID = (int)ToolStatuses.OutForMaintenance, DateApplied = applied });
            }
            var root = new ReportTreeNode();
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolID));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.StatusTypeDisplayName, true, 1f,
                SavedFilter(ReportHeadersEnum.WorkflowStepDisplayName, new ReportFilterItem((int)ToolStatuses.OutForMaintenance, "Out for maintenance"))));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ChangedByDisplayName));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.STATE_DATETIME));
            AbstractReport report = ReportFactory.CreateReport(request, root);

            // the crib's tools, not the locker's, with the status names of the request's language
            Assert.Equal(new[] { new[] { "100", "Out for maintenance", "Ann Baker", "5/2/2024 8:00:00 AM" }, new[] { "101", "Lost", null, "5/2/2024 8:00:00 AM" } },
                ReportFactory.GetReportData(request, report));
            Node(root, ReportHeadersEnum.StatusTypeDisplayName).FilterSelected = true;
            Assert.Equal(new[] { "100" }, ReportFactory.GetReportData(request, report).Select(r => r[0]));
        }

        [Fact]
        public void IssuedStatesHoldTheIssuedToolsAndThoseAStatusManagesOutOfTheirDevice()
        {
            WcfReportRequestData request = StoredTools();
            using (DbConnection connection = DalFactory.GetDbConnection(request.DbConnectionString))
            {
                connection.Open();
                new ToolStatusDb(connection).Add(new WcfToolStatus { ToolID = 100, StatusID = (int)ToolStatuses.InProcess, DateApplied = DateTime.UtcNow });
            }
            // the tool states tab's node of the managed out tools, which its hot link selects
            var root = new ReportTreeNode();
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolID));
            root.Children.Add(new ReportTreeNode(root, (ReportHeadersEnum)181));

            request.ReportType = ReportTypes.ToolIssuedStates;
            Assert.Equal(new[] { new[] { "100", "True" }, new[] { "101", "False" } }, ReportFactory.GetReportData(request, ReportFactory.CreateReport(request, root)));
            request.ReportType = ReportTypes.ToolsIssued;
            Assert.Equal(new[] { new[] { "101", "False" } }, ReportFactory.GetReportData(request, ReportFactory.CreateReport(request, root)));
        }

        [Fact]
        public void ToolUsageReportGivesTheIssuesAndReturnsAtTheLocationThroughItsActionFilter()
        {
            WcfReportRequestData request = StoredTools();
            request.ReportType = ReportTypes.ToolUsage;
            WcfEventLog Event(LogActions action, int? toolId, int locationId, int hour) => new WcfEventLog
            {
                Action = action, EventTime = new DateTime(2024, 5, 1, hour, 0, 0), ToolId = toolId, LocationSourceID = locationId,
                EmployeeId = Baker, AffectedEmployeeId = Baker, DataType = EventLogDataTypes.Tools,
            };
            using (DbConnection connection = DalFactory.GetDbConnection(request.DbConnectionString))
            {
                connection.Open();
                var eventLog = new EventLogDb(connection, false);
                eventLog.AddEventLog(Event(LogActions.IssuedToolAdded, 101, Crib, 9));
                eventLog.AddEventLog(Event(LogActions.DrawerOpened, null, Crib, 10));
                eventLog.AddEventLog(Event(LogActions.IssuedToolReturned, 101, Crib, 11));
                eventLog.AddEventLog(Event(LogActions.IssuedToolAdded, 102, Locker, 12));
            }
            var root = new ReportTreeNode();
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.EventCompletionUTC));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.LogActionDisplay, true, 1f,
                SavedFilter(ReportHeadersEnum.LogActionDisplay, new ReportFilterItem((int)LogActions.IssuedToolReturned, "Returned"))));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolID));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.IssuedToDisplayName));
            AbstractReport report = ReportFactory.CreateReport(request, root);

            // the crib's issue and return, newest first, without its other events or the locker's
            List<string[]> rows = ReportFactory.GetReportData(request, report);
            Assert.Equal(new[] { "5/1/2024 11:00:00 AM", "5/1/2024 9:00:00 AM" }, rows.Select(r => r[0]));
            Assert.Equal(new[] { "Issued tool returned", "101", "Ann Baker" }, rows[0].Skip(1));
            Node(root, ReportHeadersEnum.LogActionDisplay).FilterSelected = true;
            Assert.Equal(new[] { "5/1/2024 11:00:00 AM" }, ReportFactory.GetReportData(request, report).Select(r => r[0]));
        }

        [Fact]
        public void ToolUsageReportGivesTheEventsOfTheEmployeesChosenInItsIssuedToFilter()
        {
            WcfReportRequestData request = StoredTools();
            request.ReportType = ReportTypes.ToolUsage;
            using (DbConnection connection = DalFactory.GetDbConnection(request.DbConnectionString))
            {
                connection.Open();
                var eventLog = new EventLogDb(connection, false);
                foreach (var (toolId, issuedTo) in new (int, int?)[] { (100, null), (101, Baker) })
                {
                    eventLog.AddEventLog(new WcfEventLog { Action = LogActions.IssuedToolAdded, EventTime = new DateTime(2024, 5, 1), ToolId = toolId, LocationSourceID = Crib, EmployeeId = Baker, AffectedEmployeeId = issuedTo });
                }
            }
            var root = new ReportTreeNode();
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.ToolID));
            root.Children.Add(new ReportTreeNode(root, ReportHeadersEnum.IssuedToDisplayName, true, 1f,
                SavedFilter(ReportHeadersEnum.IssuedToDisplayName, new ReportFilterItem(Baker, "Ann Baker"))) { FilterSelected = true });

            Assert.Equal(new[] { new[] { "101", "Ann Baker" } }, ReportFactory.GetReportData(request, ReportFactory.CreateReport(request, root)));
        }

        [Fact]
        public void SavedReportNodesAreReadBackAsTheReportTheyCameFrom()
        {
            WcfReportRequestData request = StoredTools();
            ReportTreeNode root = InventoryNodes();
            root.Children.Remove(Node(root, ReportHeadersEnum.PartNumber_US));
            Node(root, ReportHeadersEnum.EmployeeDisplayName).FilterSelected = true;
            AbstractReport report = ReportFactory.CreateReport(request, root);

            string saved = report.DataContractSerializeReportNodes();
            ReportTreeNode readBack = AbstractReport.DataContractDeserializeReportNodes(saved);

            Assert.Equal(root.Children.Select(n => n.ColumnHeader), readBack.Children.Select(n => n.ColumnHeader));
            Assert.All(readBack.Children, n => Assert.Same(readBack, n.Parent));
            ReportTreeNode filterNode = Assert.Single(readBack.Children, n => n.FilterSelected);
            Assert.Equal("Employee display name = Ann Baker", filterNode.FilteredByString);
            request.ReportXmlString = saved;
            Assert.Equal(ReportFactory.GetReportData(request, report), ReportFactory.GetReportData(request, null));
        }

        [Fact]
        public void ReportIsExportedAsASpreadsheetOfItsShownColumns()
        {
            WcfReportRequestData request = StoredTools();
            ReportTreeNode root = InventoryNodes();
            Node(root, ReportHeadersEnum.EmployeeDisplayName).FilterSelected = true;
            AbstractReport report = ReportFactory.CreateReport(request, root);
            List<ReportHeader> headers = report.GetReportHeaders(true, false, out _);
            headers[0].NotForDisplay = true;
            var sectionReport = ReportFactory.CreateStandardSectionReport(report, headers, ReportFactory.GetReportData(request, report),
                CultureInfo.InvariantCulture, TimeZoneInfo.Utc, new WcfLocation { Id = Crib, Name = "Crib" }, false);
            string file = Path.Combine(mTempDir, "inventory.xlsx");

            ReportFactory.ExportReport(sectionReport, ReportAttachmentTypes.Csv, file, false, false);

            List<string[]> rows = ReportsTests.ReadRows(file);
            Assert.Equal(new[] { "Tool inventory" }, rows[0]);
            Assert.Equal(new[] { "Filtered by: Location = Crib; Employee display name = Ann Baker" }, rows[1]);
            Assert.StartsWith("Run time: ", Assert.Single(rows[2]));
            Assert.Equal(new[] { "Part number US", "Tool storage location", "Employee display name" }, rows[4]);
            Assert.Equal(new[] { "HM-1", "Crib", "Ann Baker" }, rows[5]);
            Assert.Equal(6, rows.Count);

            // an existing file is replaced only when asked to
            Assert.Throws<IOException>(() => ReportFactory.ExportReport(sectionReport, ReportAttachmentTypes.Csv, file, false, false));
            ReportFactory.ExportReport(sectionReport, ReportAttachmentTypes.Csv, file, true, false);
        }
    }
}
