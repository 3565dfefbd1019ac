using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Data.Sqlite;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.UpdateManagers;
using ToolControlDatabase.UserDefinedFields;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Parameters;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.UserDefinedFields;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    public partial class ToolControlGUITests
    {
        // ---- employees, locations, parameters, user-defined fields ----

        /// <summary>
        /// A device database made by DbUpdater in a temporary folder, as the device makes its own.
        /// </summary>
        private static DbConnectionStringBuilder NewPeopleDatabase()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ToolControlGUITests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            var connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, "Device.db"), Pooling = false };
            new DbUpdater(connectionString, false).DbUpdate();
            return connectionString;
        }

        [Fact]
        public void LocationTreePickerShowsStoredLocationsAndLetsPickWhereTheProfileAllows()
        {
            DbConnectionStringBuilder connectionString = NewPeopleDatabase();
            const int plant = 2, line = 3, cell = 4, office = 5, profileId = 9;
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                var tree = new LocationTreeDb(connection);
                foreach (var (id, parent, name, type) in new[] { (plant, EventLog.ROOT_LOCATION_ID, "Plant", LocationTypes.OrgLocation),
                    (line, plant, "Line", LocationTypes.OrgLocation), (cell, line, "Cell", LocationTypes.WorkLocation),
                    (office, EventLog.ROOT_LOCATION_ID, "Office", LocationTypes.OrgLocation) })
                {
                    new LocationDb(connection).Add(new WcfLocation(type) { Id = id, Name = name });
                    tree.Add(new WcfIdRelation { Id1 = parent, Id2 = id });
                }
                new EmployeeDb(connection, false).Add(new WcfEmployee { Id = Baker, LastName = "Baker", FirstName = "Ann", HomeLocationId = plant });
                new ProfileDb(connection).Add(new WcfProfile
                {
                    Id = profileId,
                    Name = "Line lead",
                    Permissions = Enum.GetValues(typeof(Permissions)).Cast<Permissions>().Select(p => new WcfPermission(p, p == Permissions.Add)).ToArray()
                });
                new EmployeeLocationProfilesDb(connection).Add(new WcfProfileToLocation { OwnerID = Baker, LocationID = plant, ProfileID = profileId });
            }
            LocationTreeDisplay picked = null;

            var picker = new LocationTreePickerOverlayVM(new DeviceInfo(connectionString), Permissions.Add, "Home", line, location => picked = location);

            LocationTreeNode root = Assert.Single(picker.TreeView.ToList());
            Assert.Equal(EventLog.ROOT_LOCATION_ID, root.Location.Id);
            Assert.Equal(new[] { "Office", "Plant" }, root.Children.Select(c => c.Location.Name).OrderBy(n => n));
            LocationTreeNode plantNode = root.Children.Single(c => c.Location.Id == plant);
            Assert.Equal(new[] { line, cell }, plantNode.Children.SelectMany(c => c.Traverse()).Select(n => n.Location.Id));
            // The profile held at the plant allows Add there and below it, nowhere else.
            Assert.Equal(new[] { plant, line, cell }, root.Traverse().Where(n => n.Location.Enabled).Select(n => n.Location.Id).OrderBy(id => id));
            // The start location is selected and the nodes above it are open.
            Assert.Equal(new[] { line }, root.Traverse().Where(n => n.IsSelected).Select(n => n.Location.Id));
            Assert.True(root.IsExpanded && plantNode.IsExpanded);
            Assert.False(picker.AcceptCommand.CanExecute(root.Children.Single(c => c.Location.Id == office)));
            picker.AcceptCommand.Execute(plantNode.Children.Single());
            Assert.Equal(line, picked.Id);
        }

        [Fact]
        public void TemplatedWorkLocationTakesItsSecondaryLocationAndAScannedWorkOrder()
        {
            DbConnectionStringBuilder connectionString = NewPeopleDatabase();
            const int plant = 2, bay = 3, template = 4, wing = 6, profileId = 9;
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                var templates = new LocationTemplateDb(connection);
                templates.Add(new WcfTemplateUpdate { Id = template, Name = "Hangar bay" });
                new LocationGenericDb(connection).Add(new WcfLocationGeneric(wing, "Left wing", LocationGenericTypes.LocationTemplate));
                templates.Add(new List<WcfTemplate_Generic> { new WcfTemplate_Generic(template, wing, true) });
                foreach (var (id, parent, location) in new[] { (plant, EventLog.ROOT_LOCATION_ID, new WcfLocation(LocationTypes.OrgLocation) { Id = plant, Name = "Plant" }),
                    (bay, plant, new WcfLocation(LocationTypes.WorkLocation) { Id = bay, Name = "Bay 1", TemplateId = template }) })
                {
                    new LocationDb(connection).Add(location);
                    new LocationTreeDb(connection).Add(new WcfIdRelation { Id1 = parent, Id2 = id });
                }
                new EmployeeDb(connection, false).Add(new WcfEmployee { Id = Baker, LastName = "Baker", FirstName = "Ann", HomeLocationId = plant });
                new ProfileDb(connection).Add(new WcfProfile
                {
                    Id = profileId,
                    Name = "Mechanic",
                    Permissions = Enum.GetValues(typeof(Permissions)).Cast<Permissions>().Select(p => new WcfPermission(p, p == Permissions.DepositWL)).ToArray()
                });
                new EmployeeLocationProfilesDb(connection).Add(new WcfProfileToLocation { OwnerID = Baker, LocationID = plant, ProfileID = profileId });
            }
            var info = new DeviceInfo(connectionString);
            var overlays = new List<AbstractOverlayVM>();
            info.EventManager.GetEvent<OverlayRequestEvent>().Subscribe(overlay => { overlays.Add(overlay); overlay.Activate(); }, ThreadOption.PublisherThread, true);
            (WcfLocation location, WcfLocationGeneric generic, string workOrder) chosen = default;
            var done = new ManualResetEventSlim();

            new WorkLocationSelectManager(info, plant, new WcfEmployee { Id = Baker }, plant, (employee, parentId, location, generic, workOrder) =>
            {
                chosen = (location, generic, workOrder);
                done.Set();
            });
            var selector = Assert.IsType<WorkLocationSelectorVM>(Assert.Single(overlays));
            selector.SelectCommand.Execute(Assert.Single(selector.Choices));
            var picker = Assert.IsType<LocationTemplateGenericPickerOverlayVM>(overlays[1]);
            picker.SelectCommand.Execute(Assert.Single(picker.Choices));
            var scanRequest = Assert.IsType<UserScanRequestVM>(overlays[2]);
            // A badge read is no work order; a bar code typed in by its scanner is.
            info.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("B-1", UserScanSources.RfIdeasBadgeReader));
            info.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("WO-8", UserScanSources.Keyboard));

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), string.Join("; ", info.Errors));
            Assert.Equal(bay, chosen.location.Id);
            Assert.Equal(wing, chosen.generic.Id);
            Assert.Equal("WO-8", chosen.workOrder);
            Assert.True(scanRequest.IsFinished);
        }

        [Fact]
        public void UserDefinedFieldValueIsKeptForAToolAndReadBack()
        {
            DbConnectionStringBuilder connectionString = NewPeopleDatabase();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                var colour = new WcfUserDefinedField { ID = 1, TargetTable = UserDefinedFieldTargets.MasterTool, DataType = UserDefinedFieldDataTypes.Text, NameText = new WcfCustomText("Colour") };
                new UserDefinedFieldUpdater(colour).ManageUpdate(new LogInfo(connection, -1, DateTime.UtcNow));
                var cache = new UdfCacheManager(connectionString);
                List<WcfUserDefinedField> fields = cache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool);
                var hammer = new WcfMasterTool { Id = 5, PartNumber = "HM-1", Description = "Hammer", IssueBehavior = IssueBehavior.Durable, UserDefinedFields = new object[fields.Count] };

                // The editor's display writes the typed value into the tool's value array.
                var editor = new UdfDisplayContainer(fields);
                editor.Refresh(hammer.UserDefinedFields);
                ((UserDefinedFieldDisplay<string>)Assert.Single(editor.UserDefinedFields)).FieldValue = "Blue";
                new MasterToolDb(connection, false, cache).Add(hammer);

                var shown = new UdfDisplayContainer(fields);
                shown.Refresh(new WcfMasterToolGetter(connection, cache).GetByPrimaryKey(5).UserDefinedFields);
                var field = (UserDefinedFieldDisplay<string>)Assert.Single(shown.UserDefinedFields);
                Assert.Equal("Colour", field.FieldTitle);
                Assert.Equal("Blue", field.FieldValue);
            }
        }

        /// <summary>
        /// The employee importer without its file dialog: the test hands it the spreadsheet.
        /// </summary>
        private class SpreadsheetEmployeeImporter : EmployeeImporter
        {
            public SpreadsheetEmployeeImporter(IDisplayManagerInfo info, int homeLocationId)
                : base(info, homeLocationId)
            {
            }

            protected override void LaunchFileDialog()
            {
            }

            public DataSet Load(string filePath) => LoadDataSetFromFile(filePath);
        }

        private static void WriteSpreadsheet(string path, string[][] rows)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbook = document.AddWorkbookPart();
                workbook.Workbook = new Workbook();
                WorksheetPart sheet = workbook.AddNewPart<WorksheetPart>();
                var data = new SheetData();
                foreach (string[] row in rows)
                {
                    data.AppendChild(new Row(row.Select(text => new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text)) })));
                }
                sheet.Worksheet = new Worksheet(data);
                workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Employees" }));
            }
        }

        [Fact]
        public void EmployeesAreImportedFromASpreadsheetWithItsEmptyCellsLeftEmpty()
        {
            // The central service's side of the employee import: it keeps the updates it is sent.
            var received = new List<WcfEmployeeUpdate>();
            var called = new ManualResetEventSlim();
            var service = new ServiceStandIn(typeof(IAdminClientService), call =>
            {
                Assert.Equal(nameof(IAdminClientService.EmployeeUpdates), call.MethodName);
                received.AddRange((List<WcfEmployeeUpdate>)call.InArgs[0]);
                called.Set();
                return call.InArgs[0];
            });
            var info = new DeviceInfo(NewPeopleDatabase()) { GuiType = GuiTypes.AdminClient, ServiceInterface = (IAdminClientService)service.GetTransparentProxy() };
            // The overlay manager's part: an overlay put up is activated.
            info.EventManager.GetEvent<OverlayRequestEvent>().Subscribe(overlay => overlay.Activate(), ThreadOption.PublisherThread, true);
            string path = Path.Combine(Path.GetTempPath(), "Employees-" + Guid.NewGuid().ToString("N") + ".xlsx");
            WriteSpreadsheet(path, new[]
            {
                new[] { GUIStrings.LastName, GUIStrings.FirstName, GUIStrings.UserName, GUIStrings.Badge },
                new[] { "Baker", "Ann", "abaker", "B-1" },
                new[] { "Cole", "Ben", "bcole", "" }
            });

            var importer = new SpreadsheetEmployeeImporter(info, Crib);
            AutoSpreadsheetImporter.AutoImport(info, importer.Load(path), importer);

            Assert.True(called.Wait(TimeSpan.FromSeconds(30)), string.Join("; ", info.Errors));
            Assert.Empty(info.Errors);
            Assert.Equal(new[] { "Baker", "Cole" }, received.Select(u => u.Employee.LastName));
            Assert.Equal(new[] { "abaker", "bcole" }, received.Select(u => u.Employee.UserName));
            Assert.All(received, u => Assert.Equal(Crib, u.Employee.HomeLocationId));
            Assert.Equal("B-1", received[0].Employee.Badge);
            // Every employee field is optional: an empty cell leaves its field empty.
            Assert.Null(received[1].Employee.Badge);
            Assert.Null(received[1].Employee.Email);
        }

        [Fact]
        public void OwnPersonalToolOpenedFromTheServiceShowsItsStatuses()
        {
            // The central service's side: Ann Baker's own tool, lost and due for repair, and in no
            // process.
            var service = new ServiceStandIn(typeof(IAdminClientService), call =>
                call.MethodName == nameof(IAdminClientService.GetPersonalTool)
                    ? new WcfPersonalTool { Id = 4, OwnerId = Baker, PartNumber = "DR-2", Statuses = new[] { ToolStatuses.Lost, ToolStatuses.RepairRequested } }
                    : null);
            var info = new DeviceInfo(NewPeopleDatabase()) { GuiType = GuiTypes.AdminClient, ServiceInterface = (IAdminClientService)service.GetTransparentProxy() };

            // As the admin client's link opens it: with no status types at hand.
            PersonalToolsEditorVM editor = PersonalToolsEditorVM.LoadDataFromService(info, 4);

            Assert.True(editor.CanEditInfo);
            using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                var statusTypes = new WcfStatusTypeGetter(connection);
                Assert.Equal(statusTypes.GetByPrimaryKey((int)ToolStatuses.Lost).DisplayName + ", " + statusTypes.GetByPrimaryKey((int)ToolStatuses.RepairRequested).DisplayName,
                    editor.StatusesDisplayString);
            }
        }

        [Fact]
        public void AnothersPersonalToolIsEditableOnlyWithTheEditToolPermission()
        {
            // Ben Cole's tool, in no process, opened by someone else.
            var service = new ServiceStandIn(typeof(IAdminClientService), call =>
                call.MethodName == nameof(IAdminClientService.GetPersonalTool) ? new WcfPersonalTool { Id = 4, OwnerId = 3, PartNumber = "DR-2" } : null);
            var info = new DeviceInfo(NewPeopleDatabase()) { GuiType = GuiTypes.AdminClient, ServiceInterface = (IAdminClientService)service.GetTransparentProxy() };
            Action<int, Permissions[]> grant = (employeeId, allowed) =>
            {
                using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    connection.Open();
                    new ProfileDb(connection).Add(new WcfProfile
                    {
                        Id = employeeId,
                        Name = "Profile " + employeeId,
                        Permissions = Enum.GetValues(typeof(Permissions)).Cast<Permissions>().Select(p => new WcfPermission(p, allowed.Contains(p))).ToArray()
                    });
                    new EmployeeLocationProfilesDb(connection).Add(new WcfProfileToLocation { OwnerID = employeeId, LocationID = EventLog.ROOT_LOCATION_ID, ProfileID = employeeId });
                }
            };

            // Ann Baker may only view tools; employee 5 may edit them.
            grant(Baker, new[] { Permissions.PersonalTools_View, Permissions.Tools_View, Permissions.ViewTool });
            Assert.False(PersonalToolsEditorVM.LoadDataFromService(info, 4).CanEditInfo);

            grant(5, new[] { Permissions.EditTool });
            info.CurrentEmployee = new WcfEmployee { Id = 5 };
            Assert.True(PersonalToolsEditorVM.LoadDataFromService(info, 4).CanEditInfo);
        }

        [Fact]
        public void ParameterIsChangedThroughItsUpdaterAndRefusedOutOfItsRange()
        {
            // The central service's side of a parameter update: it keeps each call's arguments and
            // hands the parameters back as saved.
            var received = new List<object[]>();
            var service = new ServiceStandIn(typeof(IAdminClientService), call =>
            {
                Assert.Equal(nameof(IAdminClientService.ParametersUpdate), call.MethodName);
                received.Add(call.InArgs);
                return call.InArgs[0];
            });
            var info = new DeviceInfo(NewPeopleDatabase()) { ServiceInterface = (IAdminClientService)service.GetTransparentProxy() };
            var published = new List<int?>();
            info.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(p => published.Add(p.DeviceBatteryControlShutdownDelaySeconds), ThreadOption.PublisherThread, true);

            // As the settings screen saves it: checked, sent to the service, then applied and
            // announced.
            var delay = new ServiceParameterGuiUpdater(new WcfServiceParameters { DeviceBatteryControlShutdownDelaySeconds = 120 });
            delay.ValidateUpdate(info);
            delay.SendUpdateToService(info);
            delay.ManageUpdate(new LogInfo(info.DbConnectionString, -1, DateTime.UtcNow), info.EventManager);

            var tooShort = new ServiceParameterGuiUpdater(new WcfServiceParameters { DeviceBatteryControlShutdownDelaySeconds = 5 });
            var refused = Assert.Throws<ToolControlValidationException>(() => tooShort.ValidateUpdate(info));

            Assert.Equal(FieldTypes.DeviceShutdownPoweroffDelay, Assert.Single(refused.ValidationErrors).Field);
            object[] sent = Assert.Single(received);
            Assert.Equal(120, ((WcfServiceParameters)sent[0]).DeviceBatteryControlShutdownDelaySeconds);
            // Sent from a device, the change is made in the name of the employee logged in there.
            Assert.Equal(Baker, (int?)sent[2]);
            Assert.Equal(new int?[] { 120 }, published);
            using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                Assert.Equal(120, new ServiceParametersDb(connection).GetServiceParameters().DeviceBatteryControlShutdownDelaySeconds);
            }
        }
    }
}
