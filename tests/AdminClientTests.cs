using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml.Serialization;
using AdminClient;
using Microsoft.Data.Sqlite;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlOperations.FileTransfer;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// AdminClient's admin client: its preferences file in a program data folder under the temporary
    /// folder, as its start reads it; the service its command line names; its session logout
    /// monitor on a database made by DbUpdater, and its customizations, as the admin client's
    /// display manager info (AbstractDisplayManagerInfo, the Mediator's base) gives them.
    /// </summary>
    [Collection("ProgramDataFolder")]
    public partial class AdminClientTests
    {
        private const int Baker = 2;

        /// <summary>
        /// The admin client's display manager info without the Mediator's screens.
        /// </summary>
        private class AdminInfo : AbstractDisplayManagerInfo
        {
            public AdminInfo(DbConnectionStringBuilder connectionString) : base(GuiTypes.AdminClient, connectionString, null, false)
            {
            }
        }

        /// <summary>
        /// Points the admin client's program data folder at a new temporary folder, as the
        /// program folder override file in the working directory does.
        /// </summary>
        private static string UseNewProgramDataFolder()
        {
            string programData = Path.Combine(Path.GetTempPath(), "AdminClientTests-" + Guid.NewGuid().ToString("N"));
            string overrideFile = Path.GetFullPath("ProgramFolderPathOverride.xml");
            using (var writer = new StreamWriter(overrideFile))
            {
                new XmlSerializer(typeof(FileTypesLocator.ProgramFolderOverrideFileSettings)).Serialize(writer, new FileTypesLocator.ProgramFolderOverrideFileSettings { OverridePath = programData });
            }
            try
            {
                FileTypesLocator.ConfigForAdminClient("server1", 8001);
            }
            finally
            {
                File.Delete(overrideFile);
            }
            return programData;
        }

        [Fact]
        public void Preferences_AreSavedAndReadBack()
        {
            string programData = UseNewProgramDataFolder();
            var preferences = new AdminPreferences
            {
                Language = Languages.German,
                StoreDatabaseInMemory = true,
                ServiceOptions = new List<AdminServiceConnectionInfo>
                {
                    new AdminServiceConnectionInfo { CommonName = "Plant 1", ComputerName = "server1", Port = 8001 },
                    new AdminServiceConnectionInfo { CommonName = "Plant 2", ComputerName = "server2", Port = 443, UseHttps = true }
                },
                LocalFileServers = new List<string> { @"\\files\tools" },
                Printers = new List<PrinterConfig> { new PrinterConfig { Name = "Label printer" } }
            };

            AdminPreferencesFileHelper.SaveToFile(preferences);
            AdminPreferences read = AdminPreferencesFileHelper.GetFromFile();

            Assert.StartsWith(programData, new FileTypesLocator(FileTypes.AdminClientPreferences).FullPath);
            Assert.Equal(Languages.German, read.Language);
            Assert.True(read.StoreDatabaseInMemory);
            Assert.Equal(new[] { "Plant 1 server1 8001 False", "Plant 2 server2 443 True" },
                read.ServiceOptions.Select(s => $"{s.CommonName} {s.ComputerName} {s.Port} {s.UseHttps}"));
            Assert.Equal(@"\\files\tools", Assert.Single(read.LocalFileServers));
            Assert.Equal("Label printer", Assert.Single(read.Printers).Name);
        }

        [Fact]
        public void SessionLogoutMonitor_LogsTheAdminOutAfterTheIdleTimeItIsGiven()
        {
            string folder = Path.Combine(Path.GetTempPath(), "AdminClientTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            var connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, "AdminClient.db"), Pooling = false };
            new DbUpdater(connectionString, false).DbUpdate();
            WcfLocation root;
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                WcfConfig config = new WcfConfigGetter(connection, null, null).GetAppliedConfigForLocationId(EventLog.ROOT_LOCATION_ID);
                config.AdminSessionTimeoutSeconds = 1;
                new ConfigDb(connection).Update(config);
                root = new LocationDb(connection).GetById(EventLog.ROOT_LOCATION_ID);
            }

            var info = new AdminInfo(connectionString);
            var monitor = new AdminSessionLogoutMonitor(info);
            var timedOut = new ManualResetEventSlim();
            monitor.InactivityTimeoutEvent += () => timedOut.Set();
            try
            {
                // the login, as the Mediator completes it: the location, then the employee (as
                // SetCurrentEmployee announces it; it also fills the id card, a WPF view model)
                info.SetCurrentLocation(root);
                info.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(new WcfEmployee { Id = Baker, LastName = "Baker" });
                Assert.True(timedOut.Wait(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                monitor.Dispose();
                info.Dispose();
            }
        }

        [Fact]
        public void Customizations_AreStreamedFromTheService()
        {
            // the service's answer: the admin dashboard stored at the root location
            string layout = CustomizationManager.SerializeCustomDashboard(new List<CustomDashboardWidget> { new CustomDashboardWidget(DashboardWidgetTypes.SystemStatus, 0, 0, 4, 4) });
            var service = new ToolControlGUITests.ServiceStandIn(typeof(IFileStreamService), call =>
            {
                var request = (WcfCustomizationStreamRequest)call.InArgs[0];
                var customizations = new List<WcfCustomization>();
                if (request.LocationId == EventLog.ROOT_LOCATION_ID)
                {
                    customizations.Add(new WcfCustomization(1, "Global", CustomizationTypes.AdminDashboard, EventLog.ROOT_LOCATION_ID, layout));
                }
                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, customizations);
                stream.Position = 0;
                return stream;
            });
            // no local database: the customizations can only come from the service
            var info = new AdminInfo(null) { StreamInterface = (IFileStreamService)service.GetTransparentProxy() };
            try
            {
                // as a login or the service's update event has it refresh (SetCurrentEmployee also
                // fills the id card, a WPF view model)
                info.CustomizationOptions.Refresh();

                Assert.Equal(DashboardWidgetTypes.SystemStatus, Assert.Single(info.CustomizationOptions.GetEffectiveDisplayDashboardWidgets(GuiTypes.AdminClient)).WidgetType);
            }
            finally
            {
                info.Dispose();
            }
        }

        [Fact]
        public void BrokenPreferencesFile_FallsBackToTheDefaults()
        {
            UseNewProgramDataFolder();
            var locator = new FileTypesLocator(FileTypes.AdminClientPreferences);
            locator.CreateDirectoryIfDoesNotExist();
            File.WriteAllText(locator.FullPath, "<AdminPreferences><Language>Klingon");

            AdminPreferences preferences = new Initializer().ReadPreferencesFromFile();

            Assert.Equal(Languages.English, preferences.Language);
            Assert.False(preferences.StoreDatabaseInMemory);
            Assert.Empty(preferences.ServiceOptions);
        }

        [Theory]
        [InlineData("server1 8001", "server1:8001")]
        [InlineData("config server1 443 HTTPS", "server1:443 https")]
        [InlineData("", null)]
        [InlineData("config", null)]
        [InlineData("server1 port", null)]
        public void ServiceNamedOnTheCommandLine_IsTheOneInitializerUses_NoneLeavesTheChoiceToTheSelector(string commandLine, string expected)
        {
            AdminServiceConnectionInfo service = Initializer.GetServiceFromArguments(commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

            Assert.Equal(expected, service == null ? null : $"{service.ComputerName}:{service.Port}{(service.UseHttps ? " https" : "")}");
        }
    }
}
