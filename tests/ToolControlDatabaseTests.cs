using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.UpdateManagers;
using ToolControlDatabase.UserDefinedFields;
using ToolControlDatabase.Validators;
using ToolControlOperations;
using ToolControlOperations.EventLog;
using ToolControlOperations.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ToolControlDatabase on a SQLite device database made in a temporary folder, the way
    /// the device's Initializer makes and opens its own: DbUpdater, which has TableCreation
    /// create a new database's tables and default rows.
    /// </summary>
    public class ToolControlDatabaseTests : IDisposable
    {
        private readonly string mTempDir = Path.Combine(Path.GetTempPath(), "ToolControlDatabaseTests-" + Guid.NewGuid().ToString("N"));
        private readonly DbConnectionStringBuilder mConnectionString;

        public ToolControlDatabaseTests()
        {
            Directory.CreateDirectory(mTempDir);
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            mConnectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(mTempDir, "Device.db"), Pooling = false };
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(mTempDir, true);
            }
            catch (IOException)
            {
                // a connection still closing; the temporary folder is left behind
            }
        }

        /// <summary>
        /// A new device database, made by DbUpdater the way Initializer does it.
        /// </summary>
        private void CreateDeviceDatabase()
        {
            new DbUpdater(mConnectionString, false).DbUpdate();
        }

        private DbConnection Open()
        {
            DbConnection connection = DalFactory.GetDbConnection(mConnectionString);
            connection.Open();
            return connection;
        }

        private static WcfEmployee NewEmployee(DbConnection connection, string lastName, string userName = null)
        {
            return new WcfEmployee
            {
                Id = new WcfEmployeeGetter(connection).GetNextAvailableLocalId(),
                LastName = lastName,
                FirstName = "Ann",
                UserName = userName,
                Badge = "B-" + lastName,
                HomeLocationId = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// An employee with an admin login (the EmployeeAccess table, which only the service
        /// database has, is added by TableCreation's own script).
        /// </summary>
        private static WcfEmployee AddEmployeeWithPassword(DbConnection connection, string lastName, string userName, string password, bool forcePwChange = false)
        {
            string script = (string)typeof(TableCreation)
                .GetField("EmployeeAccessTableCreateScript", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(new TableCreation(connection, TableCreation.DatabaseTargets.Device));
            DbModificationHelper.ExecuteSqlString(script, connection);

            WcfEmployee employee = NewEmployee(connection, lastName, userName);
            new EmployeeDb(connection, false).Add(employee);
            string salt = SaltedHasher.GetSalt();
            new EmployeeAccessDb(connection).Add(new WcfEmployeeAccess
            {
                EmployeeId = employee.Id,
                PwSalt = salt,
                PwHash = SaltedHasher.GetHash(password, salt),
                ForcePwChange = forcePwChange
            });
            return employee;
        }

        /// <summary>
        /// Validates, applies and logs one update the way the callers of IDbUpdateManager do.
        /// </summary>
        private static List<WcfEventLog> Apply(IDbUpdateManager updater, LogInfo logInfo)
        {
            List<ValidationError> errors = updater.Validate(logInfo);
            Assert.Empty(errors);
            updater.ManageUpdate(logInfo);
            List<WcfEventLog> logs = updater.LogChanges(logInfo);
            new EventLogDb(logInfo.DbConnection, false).AddEventLogs(logs);
            return logs;
        }

        // ---- the device database ----

        [Fact]
        public void DeviceDatabaseIsCreatedAndBroughtUpToDate()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                WcfLocation root = new WcfLocationGetter(connection).GetByPrimaryKey(EventLog.ROOT_LOCATION_ID);
                Assert.NotNull(root);
                Assert.Equal("Top Level", root.Name);

                WcfEmployee superUser = new WcfEmployeeGetter(connection).GetByPrimaryKey(1);
                Assert.Equal("SuperUser", superUser.LastName);
                Assert.Equal("superuser", superUser.UserName);

                Assert.NotEmpty(new WcfStatusTypeGetter(connection).GetAll());
                // A device gets its profiles from the service; the table has a column per permission.
                foreach (string permission in Enum.GetNames(typeof(Permissions)))
                {
                    Assert.True(DbModificationHelper.DbColumnExists("Profiles", permission, connection), permission);
                }
                foreach (string table in new[] { "Tools", "Pockets", "PocketSignatures", "DrawerData", "Compartments", "EventLog", "Parameters" })
                {
                    Assert.True(DbModificationHelper.DbTableExists(table, connection), table);
                }
            }
        }

        [Fact]
        public void DbUpdaterAddsWhatAnOlderDatabaseLacks()
        {
            CreateDeviceDatabase();
            using (DbConnection connection = Open())
            {
                DbModificationHelper.ExecuteSqlString("DROP TABLE Compartments", connection);
                DbModificationHelper.ExecuteSqlString("DELETE FROM Parameters", connection);
                Assert.False(DbModificationHelper.DbTableExists("Compartments", connection));
            }

            new DbUpdater(mConnectionString, false).DbUpdate();

            using (DbConnection connection = Open())
            {
                Assert.True(DbModificationHelper.DbTableExists("Compartments", connection));
                Assert.NotNull(new DeviceParametersDb(connection).GetDeviceParameters());
                // a second run changes nothing and fails on nothing
            }
            new DbUpdater(mConnectionString, false).DbUpdate();
        }

        [Fact]
        public void DeviceParametersAreValidatedAndRead()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var parametersDb = new DeviceParametersDb(connection);
                Assert.True(parametersDb.ValidateDeviceParameters());

                parametersDb.UpdateSingleParameter(ParameterNamesDevice.SerialNumber, "TB000042");
                WcfDeviceParameters parameters = parametersDb.GetDeviceParameters();

                Assert.Equal("TB000042", parameters.SerialNumber);
            }
        }

        // ---- an employee through its update manager ----

        [Fact]
        public void EmployeeIsInsertedChangedLoggedAndReadBack()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var logInfo = new LogInfo(connection, 1, DateTime.UtcNow);
                WcfEmployee employee = NewEmployee(connection, "Smith", "asmith");

                List<WcfEventLog> addLogs = Apply(new EmployeeUpdater(new WcfEmployeeUpdate { Employee = employee }, false), logInfo);

                WcfEmployee stored = new WcfEmployeeGetter(connection).GetByPrimaryKey(employee.Id);
                Assert.Equal("Smith", stored.LastName);
                Assert.Equal("asmith", stored.UserName);
                Assert.NotEmpty(addLogs);

                var changed = new WcfEmployeeGetter(connection).GetByPrimaryKey(employee.Id);
                changed.Email = "ann.smith@example.com";
                List<WcfEventLog> changeLogs = Apply(new EmployeeUpdater(new WcfEmployeeUpdate { Employee = changed }, false), new LogInfo(connection, 1, DateTime.UtcNow));

                Assert.Equal("ann.smith@example.com", new WcfEmployeeGetter(connection).GetByPrimaryKey(employee.Id).Email);
                // Only the changed field is logged: fields left null stay null.
                WcfEventLog emailLog = Assert.Single(changeLogs);
                Assert.Equal(LogActions.EmployeeEmailChanged, emailLog.Action);
                Assert.Equal(employee.Id, emailLog.AffectedEmployeeId);
                Assert.Equal(1, emailLog.EmployeeId);
                Assert.Contains("ann.smith@example.com", emailLog.Data);
                Assert.DoesNotContain(changeLogs, l => l.Action == LogActions.EmployeeNameChanged);

                List<WcfEventLog> storedLogs = new EventLogDb(connection, false).GetByTimeRange(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1));
                Assert.Contains(storedLogs, l => l.Action == LogActions.EmployeeEmailChanged && l.AffectedEmployeeId == employee.Id);
                Assert.Contains(storedLogs, l => l.Action == LogActions.EmployeeAdded && l.AffectedEmployeeId == employee.Id);
            }
        }

        [Fact]
        public void ValidatorRefusesAnEmployeeWithoutAName()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var nameless = new WcfEmployee { Id = 77, LastName = "  ", FirstName = null, HomeLocationId = EventLog.ROOT_LOCATION_ID };

                List<ValidationError> errors = nameless.Validate(connection, false);

                Assert.Contains(errors, e => e.Type == ValidationErrorTypes.FieldCannotBeBlank && e.Field == FieldTypes.Name && e.ItemId == 77);

                var updater = new EmployeeUpdater(new WcfEmployeeUpdate { Employee = nameless }, false);
                Assert.NotEmpty(updater.Validate(new LogInfo(connection, 1, DateTime.UtcNow)));
            }
        }

        // ---- authentication ----

        [Fact]
        public void AuthenticatorAcceptsTheRightPasswordOnly()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                WcfEmployee employee = AddEmployeeWithPassword(connection, "Jones", "bjones", "correct horse");

                var authenticator = new Authenticator();
                Assert.Equal(AuthenticationResult.Authenticated, authenticator.AuthenticateUser("bjones", "correct horse", connection, out int employeeId));
                Assert.Equal(employee.Id, employeeId);

                Assert.Equal(AuthenticationResult.NotAuthenticated, authenticator.AuthenticateUser("bjones", "wrong", connection, out _));
                Assert.Equal(1, new EmployeeAccessDb(connection).GetById(employee.Id).NumFailedLogins);

                Assert.Equal(AuthenticationResult.NotAuthenticated, authenticator.AuthenticateUser("nobody", "correct horse", connection, out int unknownId));
                Assert.Equal(-1, unknownId);
                Assert.Equal(AuthenticationResult.NotAuthenticated, authenticator.AuthenticateUser("bjones", "", connection, out _));
            }
        }

        [Fact]
        public void AuthenticatorAsksForANewPasswordWhenOneIsForced()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                WcfEmployee employee = AddEmployeeWithPassword(connection, "Kay", "ckay", "temp", forcePwChange: true);

                Assert.Equal(AuthenticationResult.PasswordChangeRequired, new Authenticator().AuthenticateUser("ckay", "temp", connection, out int id));
                Assert.Equal(employee.Id, id);
            }
        }

        private class FixedDomain : IDomainAuthenticator
        {
            public bool Authenticate(IEnumerable<string> domainNames, string userName, string password) => password == "domain-secret";
        }

        [Fact]
        public void DomainAuthenticationNeedsTheDomainAndAnEmployee()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var authenticator = new Authenticator(new FixedDomain());
                authenticator.AuthenticationParametersCurrent = new AuthenticationParameters { Mode = AuthenticationMode.DomainBased, UserDomains = new[] { "corp" } };

                Assert.Equal(AuthenticationResult.Authenticated, authenticator.AuthenticateUser("superuser", "domain-secret", connection, out int id));
                Assert.Equal(1, id);
                Assert.Equal(AuthenticationResult.AuthenticatedButNotInSystem, authenticator.AuthenticateUser("stranger", "domain-secret", connection, out _));
                Assert.Equal(AuthenticationResult.NotAuthenticated, authenticator.AuthenticateUser("superuser", "guess", connection, out _));
            }
        }

        // ---- rules the data access rests on ----

        [Fact]
        public void SqlErrorsBecomeToolControlExceptions()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var e = Assert.Throws<ToolControlException>(() => SqlErrorCatcher.SqlToToolControlWrapper(
                    () => DbModificationHelper.ExecuteSqlString("SELECT * FROM NoSuchTable", connection), ConditionLocations.ToolControlDevice_Initialize));
                Assert.Equal(ConditionCodes.DatabaseFailure, e.Condition.Condition);
                Assert.Equal(ConditionLocations.ToolControlDevice_Initialize, e.Condition.Location);
            }

            File.WriteAllText(Path.Combine(mTempDir, "NotADb.db"), new string('x', 4096));
            var corrupt = new SqliteConnectionStringBuilder { DataSource = Path.Combine(mTempDir, "NotADb.db"), Pooling = false };
            var corruptError = Assert.Throws<ToolControlException>(() => SqlErrorCatcher.SqlToToolControlWrapper(
                () => new DbUpdater(corrupt, false).DbUpdate(), ConditionLocations.ToolControlDevice_Initialize));
            Assert.Equal(ConditionCodes.DatabaseCorrupted, corruptError.Condition.Condition);
        }

        [Fact]
        public void DeviceSetupMakesTheDeviceItsLocationAndItsTool()
        {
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
                WcfDevice device = new WcfDeviceGetter(connection).GetForCurrentDevice();
                Assert.Equal("Z91AT001", device.SerialNumber);
                WcfLocation location = new WcfLocationGetter(connection).GetByPrimaryKey(device.InventoryLocationId);
                Assert.Equal(LocationTypes.OpticalToolBox, location.LocationType);
                Assert.NotNull(device.ToolId);

                // the device is itself a tool, shown with its master tool and home location
                WcfToolDisplay display = new WcfToolDisplayGetter(connection, null).GetByPrimaryKey(device.ToolId.Value);
                Assert.Equal(device.ToolId.Value, display.Tool.ID);
                Assert.Equal(IssueBehavior.Device, display.MasterTool.IssueBehavior);
                Assert.Equal(display.Tool.HomeLocationID, display.HomeLocation.Id);
                Assert.Empty(display.Status);
                Assert.Null(display.IssuedTool);

                Tuple<int, int> onlineOffline = new DeviceDb(connection).GetDevicesOnlineOffline(EventLog.ROOT_LOCATION_ID);
                Assert.Equal(Tuple.Create(1, 0), onlineOffline);
                new ToolStatusDb(connection).Add(new WcfToolStatus { ToolID = device.ToolId.Value, StatusID = (int)ToolStatuses.DeviceOffline, DateApplied = DateTime.UtcNow });
                Assert.Equal(Tuple.Create(0, 1), new DeviceDb(connection).GetDevicesOnlineOffline(EventLog.ROOT_LOCATION_ID));
                Assert.Equal(ToolStatuses.DeviceOffline, (ToolStatuses)Assert.Single(new WcfToolDisplayGetter(connection, null).GetByPrimaryKey(device.ToolId.Value).Status).StatusType.Id);
            }
        }

        [Fact]
        public void UnitKeepsItsNameInCustomTextAndLeavesNoneBehind()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                int textsBefore = new WcfCustomTextGetter(connection).GetAll().Count;
                var unitDb = new UnitDb(connection, false);
                var unit = new WcfUnit { Id = 5, AllowDecimals = true, CustomText = new WcfCustomText("Metre") };
                unitDb.Add(unit);

                WcfUnit stored = new WcfUnitGetter(connection).GetByPrimaryKey(5);
                Assert.True(stored.AllowDecimals);
                Assert.Equal("Metre", stored.CustomText.en);

                stored.CustomText.en = "Meter";
                stored.AllowDecimals = false;
                unitDb.Update(stored);
                WcfUnit updated = new WcfUnitGetter(connection).GetByPrimaryKey(5);
                Assert.Equal("Meter", updated.CustomText.en);
                Assert.False(updated.AllowDecimals);
                Assert.Equal(textsBefore + 1, new WcfCustomTextGetter(connection).GetAll().Count);

                unitDb.Delete(updated);
                Assert.Null(new WcfUnitGetter(connection).GetByPrimaryKey(5));
                Assert.Equal(textsBefore, new WcfCustomTextGetter(connection).GetAll().Count);
            }
        }

        [Fact]
        public void NotificationRuleIsStoredAsRowsAndReadBackWhole()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var db = new NotificationsDb(connection);
                var rule = new WcfNotificationUpdate
                {
                    SourceLocationId = EventLog.ROOT_LOCATION_ID,
                    DestEmployeeId = 1,
                    EmailAlerts = true,
                    EmailEvents = new[] { ToolStatuses.Lost, ToolStatuses.NotReturned },
                    TextEvents = new[] { ToolStatuses.Lost }
                };
                db.Add(rule);

                // one row per sending: email for alerts, email for two statuses, text for one
                Assert.Equal(4, Convert.ToInt32(ScalarOf(connection, "SELECT COUNT(*) FROM Notifications")));
                WcfNotificationUpdate stored = db.GetForSourceAndDestination(rule);
                Assert.True(stored.EmailAlerts);
                Assert.False(stored.TextAlerts);
                Assert.Equal(new[] { ToolStatuses.Lost, ToolStatuses.NotReturned }, stored.EmailEvents.OrderBy(s => s).ToArray());
                Assert.Equal(new[] { ToolStatuses.Lost }, stored.TextEvents);

                rule.EmailAlerts = false;
                rule.EmailEvents = new ToolStatuses[0];
                db.Update(rule);
                Assert.Single(db.GetForEmployee(1)[0].TextEvents);
                Assert.Empty(db.GetForEmployee(1)[0].EmailEvents);

                List<WcfNotificationUpdate> deleted = db.DeleteForEmployee(1, false);
                Assert.True(Assert.Single(deleted).Delete);
                Assert.Null(db.GetForSourceAndDestination(rule));
            }
        }

        [Fact]
        public void LinkTablesTakeExactlyTheGivenSet()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var auditDb = new AuditTypeDb(connection);
                auditDb.Add(new WcfAuditType { Id = 3, Name = "Daily", CustomText = new WcfCustomText("Daily"), ToolType = AuditToolTypes.Online });
                var links = new AuditTypesMaintenanceTypesDb(connection);

                links.UpdateMaintenanceTypesForAuditType(3, new[] { 1, 2, 2 });
                Assert.Equal(new[] { 1, 2 }, links.GetMaintenanceTypesForAuditType(3).OrderBy(i => i).ToArray());

                links.UpdateMaintenanceTypesForAuditType(3, new[] { 2 });
                Assert.Equal(new[] { 2 }, auditDb.GetMaintenanceTypeIdsForAuditTypeId(3).ToArray());

                var logInfo = new LogInfo(connection, 7, DateTime.UtcNow);
                WcfEventLog added = Assert.Single(new AuditTypesLocationsDb(logInfo).UpdateAuditTypesForLocation(EventLog.ROOT_LOCATION_ID, new[] { 3 }));
                Assert.Equal((LogActions.AddedToConfiguredAuditTypes, 3), (added.Action, added.DataIDIs));
                Assert.Equal("Daily", Assert.Single(auditDb.GetAuditTypesForLocation(EventLog.ROOT_LOCATION_ID)).Name);

                auditDb.Delete(new WcfAuditType { Id = 3 });
                Assert.Empty(links.GetMaintenanceTypesForAuditType(3));
                Assert.Empty(auditDb.GetAuditTypesForLocation(EventLog.ROOT_LOCATION_ID));
            }
        }

        [Fact]
        public void AnEnlistedConnectionKeepsOnlyTheWorkOfACompletedScope()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var shiftsDb = new ShiftsDb(connection);
                foreach (bool complete in new[] { false, true })
                {
                    using (var scope = new System.Transactions.TransactionScope())
                    {
                        connection.EnlistTransaction(System.Transactions.Transaction.Current);
                        shiftsDb.Add(new WcfShift { Id = 4, Name = "Night", StartTime = 1320, EndTime = 360, DayCode = 127 });
                        if (complete)
                            scope.Complete();
                    }
                    Assert.Equal(complete, new WcfShiftGetter(connection).GetByName("Night") != null);
                }
            }
        }

        [Fact]
        public void DeletedShiftLeavesItsEmployeesWithoutAShift()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var shiftsDb = new ShiftsDb(connection);
                shiftsDb.Add(new WcfShift { Id = 4, Name = "Night", StartTime = 1320, EndTime = 360, DayCode = 127 });
                WcfEmployee employee = NewEmployee(connection, "Lee");
                employee.ShiftId = 4;
                new EmployeeDb(connection, false).Add(employee);
                Assert.Equal(4, new WcfEmployeeGetter(connection).GetByPrimaryKey(employee.Id).ShiftId);
                Assert.Equal(4, new WcfShiftGetter(connection).GetByName("Night").Id);

                shiftsDb.SwapShiftForAllEmployees(4);
                shiftsDb.Delete(new WcfShift { Id = 4 });

                Assert.Null(new WcfEmployeeGetter(connection).GetByPrimaryKey(employee.Id).ShiftId);
                Assert.Null(new WcfShiftGetter(connection).GetByPrimaryKey(4));
            }
        }

        [Fact]
        public void GettersPageTheirRows()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var employeeDb = new EmployeeDb(connection, false);
                for (int i = 0; i < 5; i++)
                {
                    employeeDb.Add(NewEmployee(connection, "Page" + i));
                }

                List<WcfEmployee> page = new WcfEmployeeGetter(connection).GetAll(2, 3, out int count);

                Assert.Equal(6, count);
                Assert.Equal(3, page.Count);
                Assert.Equal(new WcfEmployeeGetter(connection).GetAll().Skip(2).Take(3).Select(e => e.Id), page.Select(e => e.Id));
            }
        }

        // ---- updates, their change logs and their validators ----

        [Fact]
        public void CompartmentChangeOnTheDeviceIsLoggedAgainstWhatTheCompartmentHeld()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var deviceInfo = new EventLogInfo { DeviceLocationId = EventLog.ROOT_LOCATION_ID };
                var logInfo = new LogInfo(connection, 1, DateTime.UtcNow);
                Apply(new CompartmentUpdater(new List<WcfCompartmentUpdate> { new WcfCompartmentUpdate(-1, EventLog.ROOT_LOCATION_ID, CompartmentTypes.Inventory, 3, 7) }, deviceInfo), logInfo);

                List<WcfEventLog> logs = Apply(new CompartmentUpdater(new List<WcfCompartmentUpdate> { new WcfCompartmentUpdate(-1, EventLog.ROOT_LOCATION_ID, CompartmentTypes.DropOff, 3) }, deviceInfo), logInfo);

                Assert.Equal(new[] { LogActions.DbChangeCompartmentToolRemoved, LogActions.DbChangeCompartmentTypeChanged }, logs.Select(l => l.Action).ToArray());
            }
        }

        [Fact]
        public void ADeleteOfARecordThatIsNotStoredAddsNothing()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var logInfo = new LogInfo(connection, 1, DateTime.UtcNow);

                Apply(new ReportUpdater(new WcfReport(42, "Weekly", "Tools out", ReportTypes.AllToolsSimple, null, null, delete: true)), logInfo);
                Apply(new CustomizationUpdater(new WcfCustomizationUpdate { Customization = new WcfCustomization(43, "Board", CustomizationTypes.AdminDashboard, null, "{}"), Delete = true }), logInfo);

                Assert.Null(new WcfReportGetter(connection).GetByPrimaryKey(42));
                Assert.Null(new WcfCustomizationGetter(connection).GetByPrimaryKey(43));
            }
        }

        [Fact]
        public void DeactivatedMasterToolLosesItsMaintenancePlans()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            using (var udfCache = new UdfCacheManager(mConnectionString))
            {
                new MasterToolDb(connection, false, udfCache).Add(new WcfMasterTool { Id = 5, PartNumber = "HM-1", Description = "Hammer", IssueBehavior = IssueBehavior.Durable });
                new MasterMaintenanceDb(connection, false).Add(new WcfMasterMaintenance { Id = 7, MasterToolId = 5, MaintenanceTypeId = 1, OverdueUses = 10 });
                WcfMasterTool masterTool = new WcfMasterToolGetter(connection, udfCache).GetByPrimaryKey(5);
                masterTool.Deactivated = true;

                Apply(new MasterToolUpdater(new List<WcfMasterToolUpdate> { new WcfMasterToolUpdate(masterTool) }, null, udfCache, false), new LogInfo(connection, 1, DateTime.UtcNow));

                Assert.True(new WcfMasterToolGetter(connection, udfCache).GetByPrimaryKey(5).Deactivated);
                Assert.Empty(new MasterMaintenanceDb(connection, false).GetListForMasterToolId(5));
            }
        }

        [Fact]
        public void EventOfAKitChildWithoutAPocketIsStoredWithItsKitsDrawer()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                new PocketsDb(connection, false).Add(new WcfPocket { ID = 9, LocationID = EventLog.ROOT_LOCATION_ID, Drawer = 2, ROIID = 11, MasterToolID = 5, FoamFilePartNumber = "F-1" });
                var toolsDb = new ToolsDb(connection);
                toolsDb.Add(new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, pocketId: 9, id: 20));
                toolsDb.Add(new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, id: 21));
                new ToolsParentChildDb(connection).Add(new WcfToolsParentChild(20, 21, null, topParentId: 20));

                var issued = new WcfEventLog { Action = LogActions.IssuedToolAdded, EventTime = DateTime.UtcNow, ToolId = 21, NeedsPocketLookup = true };
                new EventLogDb(connection, false).AddEventLog(issued);

                WcfEventLog stored = Assert.Single(new EventLogDb(connection, false).GetByTimeRange(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1)), l => l.ID == issued.ID);
                Assert.Equal((2, 11), (stored.Drawer, stored.RoiID));
            }
        }

        [Fact]
        public void ChildAddedToAKitIsLogged()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            using (var udfCache = new UdfCacheManager(mConnectionString))
            {
                var masterToolDb = new MasterToolDb(connection, false, udfCache);
                masterToolDb.Add(new WcfMasterTool { Id = 5, PartNumber = "KT-1", Description = "Kit", IssueBehavior = IssueBehavior.Kit });
                masterToolDb.Add(new WcfMasterTool { Id = 6, PartNumber = "HM-1", Description = "Hammer", IssueBehavior = IssueBehavior.Durable });
                var toolsDb = new ToolsDb(connection);
                toolsDb.Add(new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, id: 20));
                toolsDb.Add(new WcfTool(6, 0, EventLog.ROOT_LOCATION_ID, id: 21));
                var update = new WcfToolChangeUpdate(20) { KitTools = new[] { new WcfToolsParentChild(20, 21, null, (int?)null) } };

                List<WcfEventLog> logs = Apply(new ToolChangeUpdater(new List<WcfToolChangeUpdate> { update }, new EventLogInfo { DeviceLocationId = EventLog.ROOT_LOCATION_ID }, udfCache), new LogInfo(connection, 1, DateTime.UtcNow));

                Assert.Contains(logs, l => l.Action == LogActions.ToolParentChildAdded);
            }
        }

        [Fact]
        public void NotificationRuleChangeWithoutATextListIsLoggedAsClearingIt()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var rule = new WcfNotificationUpdate { SourceLocationId = EventLog.ROOT_LOCATION_ID, DestEmployeeId = 1, EmailEvents = new[] { ToolStatuses.Lost }, TextEvents = new[] { ToolStatuses.Lost } };
                Apply(new NotificationUpdater(rule), new LogInfo(connection, 1, DateTime.UtcNow));

                rule.TextEvents = null;
                List<WcfEventLog> logs = Apply(new NotificationUpdater(rule), new LogInfo(connection, 1, DateTime.UtcNow));

                Assert.Equal(LogActions.NotificationTextDeleted, Assert.Single(logs).Action);
                Assert.Empty(new NotificationsDb(connection).GetForSourceAndDestination(rule).TextEvents);
            }
        }

        [Fact]
        public void UserDefinedFieldIsRenamedWhenItsTargetHoldsTheMostFieldsAllowed()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                List<WcfUserDefinedField> fields = Enumerable.Range(1, 20).Select(i => new WcfUserDefinedField
                {
                    ID = i, TargetTable = UserDefinedFieldTargets.Tool, DataType = UserDefinedFieldDataTypes.Text, NameText = new WcfCustomText("Field " + i)
                }).ToList();
                var renamed = new WcfUserDefinedField { ID = 1, TargetTable = UserDefinedFieldTargets.Tool, DataType = UserDefinedFieldDataTypes.Text, NameText = new WcfCustomText("Batch") };

                Assert.Empty(renamed.Validate(connection, true, fields));
            }
        }

        private static object ScalarOf(DbConnection connection, string sql)
        {
            using (DbCommand command = DalFactory.GetDbCommand(sql, connection))
            {
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void SessionFileLinkOfAnEventWithoutLocationsIsOffered()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var eventLogDb = new EventLogDb(connection, false);
                eventLogDb.AddEventLog(new WcfEventLog { Action = LogActions.EmployeeEmailChanged, EventTime = DateTime.UtcNow, EmployeeId = 1, ParentAffEmpID = EventLog.ROOT_LOCATION_ID, DataType = EventLogDataTypes.Employees, SessionID = 3, DeviceID = 4 });

                // as the history screen, in the language of the screens, shows the employee's event
                // and the files of its session
                var request = new WcfDbEventStreamRequest(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), EventLogDataTypes.Employees, 1);
                CultureInfo uiCulture = CultureInfo.CurrentUICulture;
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                EventDisplay display;
                try
                {
                    display = eventLogDb.ConvertWcfEventToDisplayEvent(Assert.Single(eventLogDb.GetByTimeRange(request.StartTime, request.EndTime)), request, TypeDescriptor.GetConverter(typeof(LogActions)));
                }
                finally
                {
                    CultureInfo.CurrentUICulture = uiCulture;
                }
                display.FilesAvailable = new[] { FileTypes.SessionFile };

                HotLinkOption link = Assert.Single(display.GetHotLinkOptions(true), o => o.ObjectType == HotLinkObjectTypes.SessionFile);
                Assert.Equal((3, -1, 4, -1), (link.Id, link.HomeLocationId, link.SubId, link.HomeLocationId2));
            }
        }

        [Fact]
        public void AStatusActiveOnBothToolsOfASwapStaysOnceOnEach()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            using (var udfCache = new UdfCacheManager(mConnectionString))
            {
                new MasterToolDb(connection, false, udfCache).Add(new WcfMasterTool { Id = 5, PartNumber = "HM-1", Description = "Hammer", IssueBehavior = IssueBehavior.Durable });
                foreach (int id in new[] { 20, 21 })
                {
                    new ToolsDb(connection).Add(new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, id: id));
                    new ToolStatusDb(connection).Add(new WcfToolStatus { ToolID = id, StatusID = (int)ToolStatuses.RepairRequested, DateApplied = DateTime.UtcNow });
                }
                List<ToolDisplay> tools = new ToolDisplayGetter(connection, udfCache).FilterByPrimaryKeys(new[] { 20, 21 });

                // as the toolbox swaps the tools of two pockets
                tools[0].SwapStatus(tools[1], ToolStatuses.RepairRequested);

                Assert.All(tools, t => Assert.Single(t.ToolStatusesCollection, s => s.ToolStatus.StatusID == (int)ToolStatuses.RepairRequested));
            }
        }

        [Fact]
        public void KitChildWithoutAHomeLocationLinksToItsKit()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            using (var udfCache = new UdfCacheManager(mConnectionString))
            {
                new MasterToolDb(connection, false, udfCache).Add(new WcfMasterTool { Id = 5, PartNumber = "HM-1", Description = "Hammer", IssueBehavior = IssueBehavior.Durable });
                var toolsDb = new ToolsDb(connection);
                toolsDb.Add(new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, id: 20));
                // a home location the device does not hold
                toolsDb.Add(new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, homeLocationId: 99, id: 21));
                new ToolsParentChildDb(connection).Add(new WcfToolsParentChild(20, 21, null, topParentId: 20));

                List<HotLinkOption> options = new ToolDisplayGetter(connection, udfCache).GetByPrimaryKey(21).GetHotLinkOptions(true);

                Assert.Contains(options, o => o.ObjectType == HotLinkObjectTypes.Tool && o.Id == 20 && o.HomeLocationId == -1);
            }
        }

        [Fact]
        public void LockoutAttemptsStoredWithoutAValueAreReadAsTheirDefault()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var parametersDb = new DeviceParametersDb(connection);
                // as a restore from the service stores the device's parameters
                parametersDb.Add(new List<WcfParameter> { new WcfParameter(ParameterNamesDevice.ServiceLockOutFailedAttempts) });

                Assert.Equal(0, parametersDb.GetDeviceParameters().ServiceLockoutFailedAttempts);
            }
        }

        [Fact]
        public void ImportedToolDataForAnAlreadyTrainedPocketIsPointedAtThatPocket()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            using (var udfCache = new UdfCacheManager(mConnectionString))
            {
                var logInfo = new LogInfo(connection, 1, DateTime.UtcNow);
                Func<WcfTool, DeviceDrawerTrainingUpdater> training = imported => new DeviceDrawerTrainingUpdater(new List<(FoamFileItem, int)>
                {
                    (new FoamFileItem { SNumber = 4, PartNumber = "HM-1", Silhouette = new SilData(new XY(10, 10), 20, 30, null), ImportedToolData = imported }, -1)
                }, new List<FoamFileItem>(), 1, EventLog.ROOT_LOCATION_ID, udfCache);
                training(null).ManageUpdate(logInfo);

                DeviceDrawerTrainingUpdater retraining = training(new WcfTool(-1, -1, -1, pocketId: 77));
                retraining.ManageUpdate(logInfo);

                WcfPocket pocket = new WcfPocketGetter(connection).GetByDrawerAndSNumber(1, 4);
                WcfTool tool = Assert.Single(retraining.ToolUpdatesNeeded).ToolChange;
                Assert.Equal((pocket.ID, pocket.MasterToolID, EventLog.ROOT_LOCATION_ID), (tool.PocketID, tool.MasterToolID, tool.HomeLocationID));
            }
        }

        [Fact]
        public void DrawerWithAPocketHoldingNoToolIsSyncedWithoutATool()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            using (var udfCache = new UdfCacheManager(mConnectionString))
            {
                // a trained pocket that no tool has been put in yet: the training's tool updates are not run
                new DeviceDrawerTrainingUpdater(new List<(FoamFileItem, int)>
                {
                    (new FoamFileItem { SNumber = 4, PartNumber = "HM-1", Silhouette = new SilData(new XY(10, 10), 20, 30, null) }, -1)
                }, new List<FoamFileItem>(), 1, EventLog.ROOT_LOCATION_ID, udfCache).ManageUpdate(new LogInfo(connection, 1, DateTime.UtcNow));

                WcfDeviceDrawerSyncInfo sync = new DeviceToolSyncDb(connection, 1, udfCache).GetDrawerSyncInfoForService(1, EventLog.ROOT_LOCATION_ID);

                Assert.Equal(-1, Assert.Single(sync.PocketInfo).LocalToolID);
            }
        }

        [Fact]
        public void LocationUpdateWithoutALocationIsRefusedAsBlank()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var updater = new LocationUpdater(new WcfLocationUpdate { ParentId = EventLog.ROOT_LOCATION_ID }, false, null);

                List<ValidationError> errors = updater.Validate(new LogInfo(connection, 1, DateTime.UtcNow));

                Assert.Equal((ValidationErrorTypes.FieldCannotBeBlank, "Location"), (Assert.Single(errors).Type, errors[0].Details));
            }
        }

        [Fact]
        public void NewLocationUnderAParentOfTheWrongTypeIsRefused()
        {
            CreateDeviceDatabase();

            using (DbConnection connection = Open())
            {
                var update = new WcfLocationUpdate { Location = new WcfLocation(LocationTypes.ToolCribSub) { Id = 40, Name = "Shelf" }, ParentId = EventLog.ROOT_LOCATION_ID };

                List<ValidationError> errors = new LocationUpdater(update, false, null).Validate(new LogInfo(connection, 1, DateTime.UtcNow));

                Assert.Contains(errors, e => e.Field == FieldTypes.LocationType && e.ItemId == 40);
            }
        }
    }
}
