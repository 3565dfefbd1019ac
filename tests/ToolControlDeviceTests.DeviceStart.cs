using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Data.Sqlite;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDevice;
using ToolControlDevice.Login;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;
using static ToolControlDevice.Events;

namespace Tests
{
    /// <summary>
    /// ToolControlDevice's start and its parts that use ToolControlDevice's Events: the database work of the Initializer,
    /// the auto-logout monitor and the badge login. The start writes the program folder override
    /// file that the admin client's tests write too, so the two classes don't run side by side.
    /// </summary>
    [Collection("ProgramDataFolder")]
    public partial class ToolControlDeviceTests
    {
        [Fact]
        public void AutoLogoutMonitor_LogsTheEmployeeOutAfterTheIdleTimeItIsGiven_AndNotOnceLoggedOut()
        {
            var info = new TestDeviceInfo(DeviceDatabase(), new WcfConfig { InactivityTimeoutSeconds = 1 });
            var monitor = new AutoLogoutMonitor(info);
            var timedOut = new ManualResetEventSlim();
            monitor.InactivityTimeoutEvent += () => timedOut.Set();
            try
            {
                info.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = Baker });
                Assert.True(timedOut.Wait(TimeSpan.FromSeconds(5)));

                // a logout stops the countdown of the next session's login
                timedOut.Reset();
                info.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = Baker });
                info.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(EmployeeDefaults.EmployeeLocked);
                Assert.False(timedOut.Wait(TimeSpan.FromSeconds(2)));
            }
            finally
            {
                monitor.Dispose();
            }
        }

        [Fact]
        public void BadgeScan_StartsTheLoginOfItsEmployee_AnUnknownBadgeIsRefused()
        {
            var connectionString = DeviceDatabase();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new ProfileDb(connection).Add(new WcfProfile
                {
                    Id = 9,
                    Name = "Device user",
                    Permissions = Enum.GetValues(typeof(Permissions)).Cast<Permissions>()
                        .Select(p => new WcfPermission(p, p == Permissions.Device_LogIn || p == Permissions.Device_LDAPint8)).ToArray()
                });
                new EmployeeLocationProfilesDb(connection).Add(new WcfProfileToLocation { OwnerID = Baker, LocationID = DeviceLocation, ProfileID = 9 });
            }
            var info = new TestDeviceInfo(connectionString);
            var started = new List<WcfEmployee>();
            info.EventManager.GetEvent<LogInStartEvent>().Subscribe(started.Add);
            var checker = new LoginPermissionChecker(info);
            try
            {
                info.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("B-1002", UserScanSources.RfIdeasBadgeReader));
                Assert.Equal(Baker, Assert.Single(started).Id);

                info.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData("B-9999", UserScanSources.Keyboard));
                Assert.Single(started);
                WcfEventLog refused = Assert.Single(info.SavedLogs);
                Assert.Equal(LogActions.UnlockedFailedUnauthorizedUser, refused.Action);
                Assert.Equal((int)UserScanSourceDisplay.Keyboard, refused.DataIDIs);
            }
            finally
            {
                checker.Dispose();
            }
        }

        [Fact]
        public void SerialNumberEntry_TakesACribSerialOnADeviceStartedAsAToolCrib_NotOnAToolbox()
        {
            // The Mediator holds only what the Initializer gives it: the hardware of the start.
            NewDeviceSetup SetupOf(DeviceHardwareTypes hardware)
            {
                var mediator = (Mediator)FormatterServices.GetUninitializedObject(typeof(Mediator));
                typeof(Mediator).GetProperty(nameof(Mediator.DeviceParameters)).SetValue(mediator, new WcfDeviceParameters { HardwareConfig = hardware });
                return new NewDeviceSetup(mediator);
            }
            MethodInfo validate = typeof(NewDeviceSetup).GetMethod("ValidateSerialNumber", BindingFlags.NonPublic | BindingFlags.Instance);
            object[] cribSerial = { "Z99AA000", ConditionLocations.CSerialNumberEntered };

            validate.Invoke(SetupOf(DeviceHardwareTypes.ToolCrib), cribSerial);
            var refused = Assert.Throws<TargetInvocationException>(() => validate.Invoke(SetupOf(DeviceHardwareTypes.Toolbox), cribSerial));
            Assert.IsType<ToolControlValidationException>(refused.InnerException);
        }

        /// <summary>
        /// The device's start in an application domain of its own, entered by a program as the
        /// device's is (the Initializer names its mutex and program folder after the entry
        /// program): the Initializer runs there and hands back the database file it made.
        /// </summary>
        public class DeviceStart : MarshalByRefObject
        {
            public string Initialize()
            {
                using (var mutex = new Mutex())
                {
                    try
                    {
                        new Initializer().Initialize(false, false, mutex).Dispose();
                    }
                    catch (Exception)
                    {
                        // The Mediator, built last, speaks and shows screens, which only Windows
                        // has; the database work is done before it.
                    }
                }
                return new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.DatabaseFile, FileName = "Device" }).FullPath;
            }
        }

        [Fact]
        public void Initializer_CreatesAndUpdatesTheDeviceDatabaseInItsProgramDataFolder_AndStoresDefaultParameters()
        {
            string programData = Path.Combine(Path.GetTempPath(), "ToolControlDeviceTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(programData);
            string overrideFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramFolderPathOverride.xml");
            using (var writer = new StreamWriter(overrideFile))
            {
                new XmlSerializer(typeof(FileTypesLocator.ProgramFolderOverrideFileSettings)).Serialize(writer, new FileTypesLocator.ProgramFolderOverrideFileSettings { OverridePath = programData });
            }
            // an empty program that the domain runs first, so that it has an entry program
            AssemblyBuilder program = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DeviceStart"), AssemblyBuilderAccess.Save, programData);
            TypeBuilder programType = program.DefineDynamicModule("DeviceStart", "DeviceStart.exe").DefineType("Program");
            MethodBuilder main = programType.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static);
            main.GetILGenerator().Emit(OpCodes.Ret);
            programType.CreateType();
            program.SetEntryPoint(main);
            program.Save("DeviceStart.exe");
            AppDomain domain = AppDomain.CreateDomain("DeviceStart", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                domain.ExecuteAssembly(Path.Combine(programData, "DeviceStart.exe"));
                string dbPath = ((DeviceStart)domain.CreateInstanceAndUnwrap(typeof(DeviceStart).Assembly.FullName, typeof(DeviceStart).FullName)).Initialize();
                Assert.StartsWith(programData, dbPath);
                Assert.True(File.Exists(dbPath));
                DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
                using (DbConnection connection = DalFactory.GetDbConnection(new SqliteConnectionStringBuilder { DataSource = dbPath, Pooling = false }))
                {
                    connection.Open();
                    // the schema made, a default row for every device parameter, no serial number
                    Assert.Subset(new HashSet<string>(new DeviceParametersDb(connection).GetListOfAll().Select(p => p.Name)), new HashSet<string>(Enum.GetNames(typeof(ParameterNamesDevice))));
                    Assert.Null(new DeviceParametersDb(connection).GetDeviceParameters().SerialNumber);
                }
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(overrideFile);
            }
        }
    }
}
