using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Data.Sqlite;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Importer;
using ToolControlGUI.UserDefinedFields;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    public partial class ToolControlGUITests
    {
        // ---- tools ----

        [Fact]
        public void ToolsAreImportedFromASpreadsheetAndAWrongRowIsReported()
        {
            using (var device = new ToolsDevice())
            {
                object[] header = { "PartNumber", "Description", "Quantity", "IssueBehavior", "SerialNumber" };
                object[] wrenches = { "PN-100", "Torque wrench", 2, EnumStrings.IssueBehavior_Durable, "SN-1" };
                object[] gloves = { "PN-200", "Gloves", 5, EnumStrings.IssueBehavior_Consumable, null };
                string wrong = device.WriteSpreadsheet("wrong.xlsx", header, wrenches, gloves, new object[] { "PN-300", "Drill", "many", EnumStrings.IssueBehavior_Durable, null });

                // The third data row (spreadsheet row 4) has a quantity that is no number: the
                // import names it and saves nothing.
                var error = Assert.Throws<ToolControlValidationException>(() =>
                    new ToolImporterSilent(device.LocationId, device.Info, autoImportFilePath: wrong).StartImportProcess());
                Assert.Contains($"({GUIStrings.Row}: 4)", error.Condition.Details);
                Assert.Empty(device.ToolsByPartNumber());

                string right = device.WriteSpreadsheet("right.xlsx", header, wrenches, gloves);
                new ToolImporterSilent(device.LocationId, device.Info, autoImportFilePath: right).StartImportProcess();

                // A durable row gives one tool per unit, a consumable row one tool holding the
                // quantity; both sit at the device, with their new part numbers.
                var tools = device.ToolsByPartNumber();
                Assert.Equal(new[] { 1m, 1m }, tools["PN-100"].Select(t => t.Quantity));
                Assert.All(tools["PN-100"], t => Assert.Equal("SN-1", t.SerialNumber));
                Assert.Equal(5m, Assert.Single(tools["PN-200"]).Quantity);
                Assert.All(tools.SelectMany(t => t.Value), t => Assert.Equal(device.LocationId, t.HomeLocationID));
            }
        }

        [Fact]
        public void ToolsImportedFromACsvFileInCapitalsNestOnlyUnderTheParentTheyName()
        {
            using (var device = new ToolsDevice())
            {
                string durable = EnumStrings.IssueBehavior_Durable;
                // Two tools with no parent key and no parent named, then a kit K1 and its child.
                string path = device.WriteCsv("TOOLS.CSV",
                    "PartNumber,Quantity,IssueBehavior,ParentKey,ParentReference",
                    $"PN-100,1,{durable},,",
                    $"PN-200,1,{durable},,",
                    $"PN-300,1,{durable},K1,",
                    $"PN-400,1,{durable},,K1");

                new ToolImporterSilent(device.LocationId, device.Info, autoImportFilePath: path).StartImportProcess();

                var tools = device.ToolsByPartNumber();
                Assert.Null(Assert.Single(tools["PN-100"]).ParentToolID);
                Assert.Null(Assert.Single(tools["PN-200"]).ParentToolID);
                Assert.Equal(Assert.Single(tools["PN-300"]).ID, Assert.Single(tools["PN-400"]).ParentToolID);
            }
        }

        [Fact]
        public void ToolImportIsAllowedToAnEmployeeHoldingTheImportAndToolImportPermissions()
        {
            var permissions = new bool[(int)Permissions.Supervisor + 1];
            permissions[(int)Permissions.Import_ExecuteImport] = true;
            permissions[(int)Permissions.Imp_Tools] = true;

            Assert.True(ToolImporter.ImportHasPermissionsToExecute(permissions));
        }

        [Fact]
        public void InventoryListShowsTheUsersIssuedToolsOrEveryIssuedAndAlertedTool()
        {
            using (var device = new ToolsDevice())
            {
                List<int> ids = device.AddTools("PN-100", 4);
                WcfEmployee other = device.AddEmployee("Other");
                using (DbConnection connection = device.Open())
                {
                    var issuedTools = new IssuedToolDb(connection);
                    issuedTools.Add(new WcfIssuedTool { ToolId = ids[0], EmployeeId = device.Info.CurrentEmployee.Id, IssuedTime = DateTime.UtcNow, Quantity = 1, IssueBehavior = IssueBehavior.Durable });
                    issuedTools.Add(new WcfIssuedTool { ToolId = ids[1], EmployeeId = other.Id, IssuedTime = DateTime.UtcNow, Quantity = 1, IssueBehavior = IssueBehavior.Durable });
                    new ToolStatusDb(connection).Add(new WcfToolStatus { ToolID = ids[2], StatusID = (int)ToolStatuses.Lost, DateApplied = DateTime.UtcNow });
                }

                List<ToolDisplay> list = device.ToolDisplays();

                int[] Shown(int? employeeId) => list.Where(t => AbstractToolDisplayListVM.ToolDisplayViewFilter(t, employeeId)).Select(t => t.Id).OrderBy(id => id).ToArray();
                Assert.Equal(new[] { ids[0] }, Shown(device.Info.CurrentEmployee.Id));
                Assert.Equal(new[] { ids[1] }, Shown(other.Id));
                Assert.Equal(new[] { ids[0], ids[1], ids[2] }, Shown(null));
            }
        }

        [Fact]
        public void ToolStatusChangeIsRecordedThroughTheToolUpdater()
        {
            using (var device = new ToolsDevice())
            {
                int id = device.AddTools("PN-100", 1).Single();
                var updated = new List<int>();
                device.Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(updated.AddRange, ThreadOption.PublisherThread, true);

                // The tool overlay's change: a status set on the shown tool, saved as its update.
                ToolDisplay tool = device.ToolDisplays().Single();
                tool.ActivateStatus(ToolStatuses.RepairRequested, device.Info.CurrentEmployee);
                Assert.True(tool.IsChanged);
                ToolChangeUpdaterFactory.ExecuteUpdater(device.Info, tool.WcfUpdate(DateTime.UtcNow, device.Info.CurrentEmployee), device.LocationId, device.LocationId);

                using (DbConnection connection = device.Open())
                {
                    WcfToolStatus status = new WcfToolStatusGetter(connection).GetByToolIdAndStatusId(id, (int)ToolStatuses.RepairRequested);
                    Assert.Equal(device.Info.CurrentEmployee.Id, status.EmployeeID);
                }
                Assert.Contains(id, updated);
                Assert.Equal(ToolStatuses.RepairRequested, (ToolStatuses)device.ToolDisplays().Single().ToolStatusesCollection.Single(s => s.IsActive).StatusType.Id);
            }
        }

        [Fact]
        public void TwoDeactivatedChildrenOfAKitAreBothTakenOffTheKit()
        {
            using (var device = new ToolsDevice())
            {
                int kit = device.AddTools("KT-1", 1, IssueBehavior.Kit).Single();
                List<int> children = device.AddTools("PN-100", 2);
                List<WcfToolChangeUpdate> updates;
                using (DbConnection connection = device.Open())
                {
                    var tools = new WcfToolGetter(connection);
                    children.ForEach(child => new ToolsParentChildDb(connection).Add(new WcfToolsParentChild(kit, child, null, topParentId: kit)));
                    updates = children.Select(child => new WcfToolChangeUpdate(child, new WcfTool(tools.GetByPrimaryKey(child)) { Deactivated = true })).ToList();
                }

                // As a deactivation saves them: the kit's part is added to the updates, then sent.
                ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(device.Info, updates);
                ToolChangeUpdaterFactory.ExecuteUpdater(device.Info, updates, device.LocationId, device.LocationId);

                using (DbConnection connection = device.Open())
                {
                    Assert.Empty(new WcfToolsParentChildGetter(connection).FilterByParentId(kit));
                }
            }
        }

        [Fact]
        public void MassScrapDeactivatesAKitAndRefusesTheDevicesOwnTool()
        {
            using (var device = new ToolsDevice())
            {
                int kit = device.AddTools("KT-1", 1, IssueBehavior.Kit).Single();
                List<WcfTool> tools;
                using (DbConnection connection = device.Open())
                {
                    var getter = new WcfToolGetter(connection);
                    tools = new List<WcfTool> { getter.GetByPrimaryKey(kit), getter.GetByPrimaryKey(new WcfDeviceGetter(connection).GetForCurrentDevice().ToolId.Value) };
                }
                var overlays = new BlockingCollection<AbstractOverlayVM>();
                device.Info.EventManager.GetEvent<OverlayRequestEvent>().Subscribe(o => overlays.Add(o), true);

                // As the scrap hot link runs it: the edit shows itself, then asks to confirm the one tool it takes.
                AbstractMassToolEditVM scrap = MassToolEditFactory.GetMassToolEditUpdater(new HotLinkEditInfo(HotLinkMenuGroupTypes.Scrap, -1,
                    tools.Select(t => new MassEditTarget(t.ID, t.HomeLocationID, -1)).ToList()), device.Info, device.LocationId);
                scrap.Launch();
                scrap.Execute();
                Assert.True(overlays.TryTake(out _, 5000));
                Assert.True(overlays.TryTake(out AbstractOverlayVM confirm, 5000));
                ((DialogOverlayVM)confirm).AnswerCommand.Execute(true);
                // The answer's refresh of the buttons needs WPF: its error is passed over.
                AbstractOverlayVM done;
                do Assert.True(overlays.TryTake(out done, 5000), scrap.ProgressLog); while (done is ErrorMessageOverlayVM);

                using (DbConnection connection = device.Open())
                {
                    var getter = new WcfToolGetter(connection);
                    Assert.Equal(new[] { true, false }, tools.Select(t => getter.GetByPrimaryKey(t.ID).Deactivated));
                }
            }
        }

        [Fact]
        public void NumericUserDefinedFieldClearedByTheUserHoldsNoValue()
        {
            var values = new object[] { 5 };
            var field = (UserDefinedFieldDisplayNumeric<int?>)UserDefinedFieldDisplayFactory.BuildUdfDisplay(
                new WcfUserDefinedField { DataType = UserDefinedFieldDataTypes.Integer, NameText = new WcfCustomText("Bin") }, 0);
            field.RefreshValues(values);

            field.FieldValueString = "";

            Assert.Null(values[0]);
            Assert.Null(field.FieldValue);
        }

        /// <summary>
        /// A device with its own SQLite database in a temporary folder (set up as the device's
        /// Initializer does), a signed-in employee, and the display manager info the screens get.
        /// </summary>
        private sealed class ToolsDevice : IDisposable
        {
            private readonly string mFolder = Path.Combine(Path.GetTempPath(), "ToolControlGUITests-" + Guid.NewGuid().ToString("N"));
            private readonly DbConnectionStringBuilder mConnectionString;

            public ToolsDevice()
            {
                Directory.CreateDirectory(mFolder);
                DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
                mConnectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(mFolder, "Device.db"), Pooling = false };
                WcfLocation location;
                using (DbConnection connection = Open())
                {
                    var creation = new TableCreation(connection, TableCreation.DatabaseTargets.Device);
                    creation.CreateDatabaseTablesFromScratch();
                    creation.DefaultTableInitialization();
                    creation.DeviceSetup("Z91AT001");
                }
                new DbUpdater(mConnectionString, false).DbUpdate();
                using (DbConnection connection = Open())
                {
                    location = new WcfLocationGetter(connection).GetByPrimaryKey(new WcfDeviceGetter(connection).GetForCurrentDevice().InventoryLocationId);
                }
                Info = new DeviceInfo(mConnectionString)
                {
                    CurrentEmployee = AddEmployee("Signed-in"), CurrentLocation = location, EventInfo = new EventLogInfo { DeviceLocationId = location.Id }, GuiType = GuiTypes.Device
                };
                Info.ErrorHandlerFactory = new ErrorHandlerFactory(Info);
            }

            public DeviceInfo Info { get; }

            public int LocationId => Info.CurrentLocation.Id;

            public DbConnection Open()
            {
                DbConnection connection = DalFactory.GetDbConnection(mConnectionString);
                connection.Open();
                return connection;
            }

            public WcfEmployee AddEmployee(string lastName)
            {
                using (DbConnection connection = Open())
                {
                    var employee = new WcfEmployee
                    {
                        Id = new WcfEmployeeGetter(connection).GetNextAvailableLocalId(),
                        LastName = lastName,
                        FirstName = "Ann",
                        Badge = "B-" + lastName,
                        HomeLocationId = EventLog.ROOT_LOCATION_ID
                    };
                    new EmployeeDb(connection, false).Add(employee);
                    return employee;
                }
            }

            /// <summary>
            /// New tools (durable unless given) of a new part at the device, added as the importer adds them.
            /// </summary>
            public List<int> AddTools(string partNumber, int count, IssueBehavior issueBehavior = IssueBehavior.Durable)
            {
                List<WcfToolChangeUpdate> updates = Enumerable.Range(0, count).Select(_ => new WcfToolChangeUpdate(-1,
                    new WcfTool(-1, false, -1, -1, LocationId, LocationId, null, null, null, null, null, null, 1m, null, null, null),
                    newToolMasterInfo: new WcfNewToolMasterInfo(-1, partNumber, partNumber, -1, issueBehavior, null))).ToList();
                ToolChangeUpdaterFactory.ExecuteUpdater(Info, updates, LocationId, LocationId);
                return updates.Select(u => u.Id).ToList();
            }

            public Dictionary<string, List<WcfTool>> ToolsByPartNumber()
            {
                using (DbConnection connection = Open())
                {
                    var masterTools = new WcfMasterToolGetter(connection);
                    return new WcfToolGetter(connection).FilterByDeviceLocationId(LocationId)
                        .Select(t => (tool: t, master: masterTools.GetByPrimaryKey(t.MasterToolID)))
                        .Where(t => t.master.IssueBehavior != IssueBehavior.Device)
                        .GroupBy(t => t.master.PartNumber)
                        .ToDictionary(g => g.Key, g => g.Select(t => t.tool).ToList());
                }
            }

            /// <summary>
            /// The device's tools as its inventory list shows them, the device itself left out.
            /// </summary>
            public List<ToolDisplay> ToolDisplays()
            {
                using (DbConnection connection = Open())
                {
                    return new ToolDisplayGetter(connection, null).FilterByLocationId(LocationId)
                        .Where(t => t.MasterTool.IssueBehavior != IssueBehavior.Device).ToList();
                }
            }

            public string WriteCsv(string name, params string[] lines)
            {
                string path = Path.Combine(mFolder, name);
                File.WriteAllLines(path, lines);
                return path;
            }

            public string WriteSpreadsheet(string name, params object[][] rows)
            {
                string path = Path.Combine(mFolder, name);
                using (SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();
                    WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    var sheetData = new SheetData();
                    worksheetPart.Worksheet = new Worksheet(sheetData);
                    workbookPart.Workbook.AppendChild(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Tools" }));
                    for (int r = 0; r < rows.Length; r++)
                    {
                        var row = new Row { RowIndex = (uint)(r + 1) };
                        for (int c = 0; c < rows[r].Length; c++)
                        {
                            string reference = (char)('A' + c) + (r + 1).ToString(CultureInfo.InvariantCulture);
                            object value = rows[r][c];
                            if (value is string text)
                            {
                                row.AppendChild(new Cell { CellReference = reference, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text)) });
                            }
                            else if (value != null)
                            {
                                row.AppendChild(new Cell { CellReference = reference, CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture)) });
                            }
                        }
                        sheetData.AppendChild(row);
                    }
                }
                return path;
            }

            public void Dispose()
            {
                try
                {
                    Directory.Delete(mFolder, true);
                }
                catch (IOException)
                {
                    // a connection still closing; the temporary folder is left behind
                }
            }
        }
    }
}
