using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Xml.Serialization;
using Common;
using Microsoft.Data.Sqlite;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.UpdateManagers;
using ToolControlDevice;
using ToolControlDevice.FileManagement;
using ToolControlDevice.Login;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlGUI.UserDefinedFields;
using ToolControlOperations.EventLog;
using ToolControlOperations.FoamFiles;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ToolControlDevice's device program: its monitors, the badge login and the service syncer, on a device
    /// database made by DbUpdater in a temporary folder, as the device makes its own.
    /// </summary>
    public partial class ToolControlDeviceTests
    {
        private const int DeviceLocation = 10;
        private const int Baker = 2;

        /// <summary>
        /// What the device's parts are given instead of the Mediator: the device database, its
        /// location and config, and the event manager they talk through.
        /// </summary>
        private class TestDeviceInfo : IDeviceInfo, IErrorHandlerFactory
        {
            public TestDeviceInfo(DbConnectionStringBuilder connectionString, WcfConfig config = null)
            {
                DbConnectionString = connectionString;
                DeviceConfig = config ?? new WcfConfig();
                UserDefinedFieldCache = new UserDefinedFieldCacheManager(this);
            }

            public List<WcfEventLog> SavedLogs { get; } = new List<WcfEventLog>();
            public IEventAggregator EventManager { get; } = new EventAggregator();
            public IErrorHandlerFactory ErrorHandlerFactory => this;
            public IAdminClientService ServiceInterface => null;
            public IFileStreamService StreamInterface => null;
            public DbConnectionStringBuilder DbConnectionString { get; }
            public WcfEmployee CurrentEmployee => EmployeeDefaults.EmployeeLocked;
            public WcfLocation CurrentLocation => DeviceLocation;
            public WcfServiceInfo ServiceInfo => null;
            public Languages SelectedLanguage => Languages.English;
            public EventLogInfo EventInfo { get; } = new EventLogInfo { DeviceLocationId = ToolControlDeviceTests.DeviceLocation };
            public GuiTypes GuiType => GuiTypes.Device;
            public bool IsEmployeeLoggedIn => false;
            public EmployeeIdCardVM CurrentEmployeeIdCardVM => null;
            public bool CustomerApiEnabled => false;
            public List<PrinterConfig> Printers => null;
            public CustomizationManager CustomizationOptions => null;
            public bool IsOverlayShowing(AbstractOverlayVM ignoredOverlay = null) => false;
            public string SystemIdentifier => "Device";
            public IAbstractToolInventoryListVM ToolListManager => null;
            public UserDefinedFieldCacheManager UserDefinedFieldCache { get; }
            public WcfDevice Device => null;
            public WcfEmployee SessionEmployee => EmployeeDefaults.EmployeeLocked;
            public WcfLocation DeviceLocation { get; } = new WcfLocation(LocationTypes.RfidCabinet) { Id = ToolControlDeviceTests.DeviceLocation, Name = "Cabinet" };
            public WcfConfig DeviceConfig { get; }
            public WcfDeviceParameters DeviceParameters => null;
            public void UpdateCurrentLocation(WcfLocation location = null) { }
            public WcfEventLog SaveEventLogToDatabase(WcfEventLog log) { SavedLogs.Add(log); return log; }
            public List<WcfEventLog> SaveEventLogsToDatabase(List<WcfEventLog> logs) { SavedLogs.AddRange(logs); return logs; }
            public void SetSelectedLanguage(Languages? language = null) { }
            public bool AdvancedFeaturesEnabled => false;

            public void Invoke(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => theAction();
            public Action Get(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => theAction;
            public Action<T> Get<T>(Action<T> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => theAction;
            public Action<T1, T2> Get<T1, T2>(Action<T1, T2> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => theAction;
        }

        /// <summary>
        /// A device database with the device location, an employee with a badge, a hammer master
        /// tool and one tool of it stored under a local id.
        /// </summary>
        private static SqliteConnectionStringBuilder DeviceDatabase(int toolId = 5)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ToolControlDeviceTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            var connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, "Device.db"), Pooling = false };
            new DbUpdater(connectionString, false).DbUpdate();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new LocationDb(connection).Add(new WcfLocation(LocationTypes.RfidCabinet) { Id = DeviceLocation, Name = "Cabinet" });
                new LocationTreeDb(connection).Add(new WcfIdRelation { Id1 = EventLog.ROOT_LOCATION_ID, Id2 = DeviceLocation });
                new EmployeeDb(connection, false).Add(new WcfEmployee { Id = Baker, LastName = "Baker", FirstName = "Ann", DisplayName = "Ann Baker", Badge = "B-1002", HomeLocationId = DeviceLocation });
                new MasterToolDb(connection, false).Add(new WcfMasterTool { Id = 5, PartNumber = "HM-1", Description = "Hammer", IssueBehavior = IssueBehavior.Durable });
                new ToolsDb(connection).Add(new WcfTool(5, 0, DeviceLocation, DeviceLocation, id: toolId));
            }
            return connectionString;
        }

        [Fact]
        public void PastDueMonitor_MarksAToolIssuedLongerThanTheDueTimePastDue()
        {
            var connectionString = DeviceDatabase();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new ServiceParametersDb(connection).UpdateServiceParameters(new WcfServiceParameters { IssuedToolsPastDueTimeLength = 60 });
                new ToolsDb(connection).Add(new WcfTool(5, 0, DeviceLocation, DeviceLocation, id: 6));
                new IssuedToolDb(connection).Add(new WcfIssuedTool { ToolId = 5, LoggingToolId = 5, EmployeeId = Baker, IssuedTime = DateTime.UtcNow.AddHours(-3), Quantity = 1 });
                new IssuedToolDb(connection).Add(new WcfIssuedTool { ToolId = 6, LoggingToolId = 6, EmployeeId = Baker, IssuedTime = DateTime.UtcNow.AddMinutes(-5), Quantity = 1 });
            }

            var monitor = new PastDueMonitor(new TestDeviceInfo(connectionString));
            monitor.Dispose();

            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                var pastDue = new ToolStatusDb(connection).GetListOfAllForStatusType(ToolStatuses.IssuedPastDue);
                Assert.Equal(new[] { 5 }, pastDue.Select(s => s.ToolID));
            }
        }

        /// <summary>
        /// The central service as the device sees it through its contract: only UpdateTools
        /// answers, giving each local tool the id the service assigns (a tool it knows keeps its
        /// id).
        /// </summary>
        private class ServiceAssigningToolIds : RealProxy
        {
            public ServiceAssigningToolIds() : base(typeof(IDeviceService))
            {
            }

            public List<WcfToolUpdate> SentUpdates { get; } = new List<WcfToolUpdate>();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName != nameof(IDeviceService.UpdateTools))
                {
                    throw new NotSupportedException(call.MethodName);
                }
                var updates = (List<WcfToolUpdate>)call.Args[0];
                SentUpdates.AddRange(updates);
                var assigned = updates.Select(u => u.ToolID >= TableCreation.LOCAL_RESERVED_ID_LIMIT ? u
                    : new WcfToolUpdate { ToolID = u.ToolID, Tool = new WcfTool(u.Tool) { ID = u.ToolID + TableCreation.LOCAL_RESERVED_ID_LIMIT } }).ToList();
                return new ReturnMessage(assigned, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ToolSyncer_SendsTheLocalTools_AndStoresThemUnderTheIdsTheServiceAssigned()
        {
            var connectionString = DeviceDatabase(toolId: 5);
            var service = new ServiceAssigningToolIds();
            var info = new TestDeviceInfo(connectionString);

            new DeviceToolSyncer().SyncWithService((IDeviceService)service.GetTransparentProxy(), connectionString, Baker, info.UserDefinedFieldCache);

            Assert.Equal(new[] { 5 }, service.SentUpdates.Select(u => u.ToolID));
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                var tools = new ToolsDb(connection);
                Assert.Null(tools.GetById(5));
                Assert.Equal(5, tools.GetById(5 + TableCreation.LOCAL_RESERVED_ID_LIMIT).MasterToolID);
            }
        }

        /// <summary>
        /// The connection manager's loop once connected, with the stood-in service as its channel.
        /// </summary>
        private static void FlushPendingUpdates(TestDeviceInfo info, RealProxy service, DbConnection connection)
        {
            var manager = new DeviceServiceConnectionManager(null, null, 0, false, info, false);
            typeof(DeviceServiceConnectionManager).GetProperty(nameof(manager.DeviceService)).SetValue(manager, service.GetTransparentProxy());
            typeof(DeviceServiceConnectionManager).GetMethod("FlushPendingUpdates", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { connection, null });
        }

        [Fact]
        public void ConnectionLoopFlush_SendsAToolIssuedHereToTheService_AndClearsItsPendingUpdates()
        {
            const int toolId = TableCreation.LOCAL_RESERVED_ID_LIMIT + 5;
            var connectionString = DeviceDatabase(toolId);
            var info = new TestDeviceInfo(connectionString);
            ToolChangeUpdaterFactory.ExecuteUpdater(info, new WcfToolChangeUpdate(toolId, null, new WcfIssuedToolUpdate(new WcfIssuedTool
            {
                ToolId = toolId, LoggingToolId = toolId, EmployeeId = Baker, IssuedTime = DateTime.UtcNow, IssueBehavior = IssueBehavior.Durable, Quantity = 1
            }, Baker, 1)), DeviceLocation, DeviceLocation);

            var service = new ServiceAssigningToolIds();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                FlushPendingUpdates(info, service, connection);

                WcfToolUpdate sent = Assert.Single(service.SentUpdates);
                Assert.Equal(toolId, sent.ToolID);
                Assert.Equal(Baker, sent.IssuedTool.EmployeeId);
                Assert.Null(new PendingUpdateDb(connection).GetTopPriority());
            }
        }

        /// <summary>
        /// The central service as a responsibility request and a drawer's sync meet it: it hands
        /// out the tool as it stores it, takes the updated tools, is told which tool's request is
        /// done, and takes a drawer's pockets with nothing to remap.
        /// </summary>
        private class ServiceTakingDeviceChanges : RealProxy
        {
            public ServiceTakingDeviceChanges() : base(typeof(IDeviceService))
            {
            }

            public List<int> CompletedToolIds { get; } = new List<int>();
            public List<WcfDeviceDrawerSyncInfo> SyncedDrawers { get; } = new List<WcfDeviceDrawerSyncInfo>();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                switch (call.MethodName)
                {
                    case nameof(IDeviceService.GetToolUpdate):
                        int toolId = (int)call.Args[0];
                        result = new WcfToolUpdate { ToolID = toolId, Tool = new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, EventLog.ROOT_LOCATION_ID, id: toolId) };
                        break;
                    case nameof(IDeviceService.UpdateTools):
                        result = call.Args[0];
                        break;
                    case nameof(IDeviceService.ToolResponsibilityUpdateComplete):
                        CompletedToolIds.Add((int)call.Args[0]);
                        break;
                    case nameof(IDeviceService.SyncDeviceDrawer):
                        SyncedDrawers.Add((WcfDeviceDrawerSyncInfo)call.Args[0]);
                        result = new List<WcfPocketSyncData>();
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ResponsibilityRequestedHere_IsSentToTheService_AndTheToolIsHomedHere()
        {
            const int toolId = TableCreation.LOCAL_RESERVED_ID_LIMIT + 6;
            var connectionString = DeviceDatabase();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new ToolsDb(connection).Add(new WcfTool(5, 0, EventLog.ROOT_LOCATION_ID, EventLog.ROOT_LOCATION_ID, id: toolId));
            }
            var info = new TestDeviceInfo(connectionString);
            // as the device's transfer screen requests a tool for the device's own location
            ToolResponsibilityUpdaterFactory.GetRequestUpdater(new List<int> { toolId }, DeviceLocation, DeviceLocation, false, info.UserDefinedFieldCache, DeviceLocation).Execute(info);

            var service = new ServiceTakingDeviceChanges();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                FlushPendingUpdates(info, service, connection);

                Assert.Equal(new[] { toolId }, service.CompletedToolIds);
                Assert.Equal(DeviceLocation, new ToolsDb(connection).GetById(toolId).HomeLocationID);
                Assert.Null(new PendingUpdateDb(connection).GetTopPriority());
            }
        }

        [Fact]
        public void DrawerTrainedHere_IsSyncedToTheService()
        {
            var connectionString = DeviceDatabase();
            var info = new TestDeviceInfo(connectionString);
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                // as the drawer training stores a newly trained pocket of drawer 1 and its new tool
                var logInfo = new LogInfo(connection, Baker, DateTime.UtcNow);
                var training = new DeviceDrawerTrainingUpdater(new List<(FoamFileItem, int)>
                {
                    (new FoamFileItem { SNumber = 4, PartNumber = "HM-1", Silhouette = new SilData(new XY(10, 10), 20, 30, null) }, -1)
                }, new List<FoamFileItem>(), 1, DeviceLocation, info.UserDefinedFieldCache);
                training.ManageUpdate(logInfo);
                new ToolChangeLocalUpdater(training.ToolUpdatesNeeded, info.EventInfo, info.UserDefinedFieldCache).Execute(logInfo);

                var service = new ServiceTakingDeviceChanges();
                FlushPendingUpdates(info, service, connection);

                Assert.Equal(1, Assert.Single(service.SyncedDrawers).Drawer);
                Assert.Null(new PendingUpdateDb(connection).GetTopPriority());
            }
        }

        /// <summary>
        /// The central service's file streams as the device sees them through their contract: the
        /// tables and files it is given; any other table streams no rows, and a file it is told to
        /// deny is refused with that denial.
        /// </summary>
        private class StreamService : RealProxy
        {
            public StreamService() : base(typeof(IFileStreamService))
            {
            }

            public Dictionary<DbStreamDataTypes, object> Tables { get; } = new Dictionary<DbStreamDataTypes, object>();
            public Dictionary<FileTypes, byte[]> Files { get; } = new Dictionary<FileTypes, byte[]>();
            public Dictionary<FileTypes, ConditionCodes> Denials { get; } = new Dictionary<FileTypes, ConditionCodes>();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var stream = new MemoryStream();
                switch (call.MethodName)
                {
                    case nameof(IFileStreamService.DbStream):
                        Tables.TryGetValue(((WcfDbStreamRequest)call.Args[0]).DataType, out object rows);
                        new BinaryFormatter().Serialize(stream, rows ?? new NoRows());
                        stream.Position = 0;
                        break;
                    case nameof(IFileStreamService.PullFile):
                        var type = ((WcfFileTransferRequest)call.Args[0]).Type;
                        if (Denials.TryGetValue(type, out ConditionCodes denial))
                        {
                            return new ReturnMessage(new FaultException<CustomFault>(new CustomFault(new ConditionInfo(denial, ConditionLocations.FileTransfer))), call);
                        }
                        stream = new MemoryStream(Files[type]);
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(stream, null, 0, call.LogicalCallContext, call);
            }

            /// <summary>
            /// No rows of a table: read back as null.
            /// </summary>
            [Serializable]
            private class NoRows : IObjectReference
            {
                public object GetRealObject(StreamingContext context) => null;
            }
        }

        [Fact]
        public void JoinMergeSync_StoresTheStreamedEmployees_ExceptTheJoiningOne()
        {
            var connectionString = DeviceDatabase();
            var service = new StreamService();
            service.Tables[DbStreamDataTypes.Devices] = new List<WcfDevice>();
            service.Tables[DbStreamDataTypes.Employees] = new List<WcfEmployee>
            {
                new WcfEmployee { Id = Baker, LastName = "Renamed", FirstName = "Ann", DisplayName = "Ann Renamed", Badge = "B-1002", HomeLocationId = DeviceLocation },
                new WcfEmployee { Id = 3, LastName = "Carter", FirstName = "Cy", DisplayName = "Cy Carter", Badge = "B-1003", HomeLocationId = DeviceLocation }
            };

            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new DbSyncerMerge(new TestDeviceInfo(connectionString), Baker, DeviceLocation).SyncWithService((IFileStreamService)service.GetTransparentProxy(), connection);

                var employees = new EmployeeDb(connection, false);
                Assert.Equal("Carter", employees.GetById(3).LastName);
                Assert.Equal("Baker", employees.GetById(Baker).LastName);
            }
        }

        /// <summary>
        /// The device's folders put under a new temporary program data folder, by an override file
        /// in the working directory as on a device.
        /// </summary>
        private static string DeviceProgramData()
        {
            string programData = Path.Combine(Path.GetTempPath(), "ToolControlDeviceTests-" + Guid.NewGuid().ToString("N"));
            string overrideFile = Path.GetFullPath("ProgramFolderPathOverride.xml");
            using (var writer = new StreamWriter(overrideFile))
            {
                new XmlSerializer(typeof(FileTypesLocator.ProgramFolderOverrideFileSettings)).Serialize(writer, new FileTypesLocator.ProgramFolderOverrideFileSettings { OverridePath = programData });
            }
            try
            {
                FileTypesLocator.ConfigForDevice();
            }
            finally
            {
                File.Delete(overrideFile);
            }
            return programData;
        }

        [Fact]
        public void DeviceKey_IsPulledFromTheServiceToItsPath()
        {
            string programData = DeviceProgramData();
            var service = new StreamService();
            service.Files[FileTypes.DeviceKey] = new byte[] { 1, 2, 3 };

            DeviceKeyGetter.DownloadFromService((IFileStreamService)service.GetTransparentProxy());

            string keyPath = new FileTypesLocator(FileTypes.DeviceKey).FullPath;
            Assert.StartsWith(programData, keyPath);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(keyPath));
        }

        /// <summary>
        /// The connected manager's stream channels: each one is the stood-in service.
        /// </summary>
        private class StreamChannels : ChannelFactory<IFileStreamService>
        {
            private readonly IFileStreamService mService;

            public StreamChannels(IFileStreamService service) : base(new BasicHttpBinding(), new EndpointAddress("http://localhost/"))
            {
                mService = service;
            }

            public override IFileStreamService CreateChannel(EndpointAddress address, Uri via) => mService;
        }

        [Fact]
        public void FileTransferTheServiceDenies_LeavesTheQueue_AndTheDenialStillReachesTheConnectionLoop()
        {
            var connectionString = DeviceDatabase();
            DeviceProgramData();
            var service = new StreamService();
            service.Denials[FileTypes.FoamFile] = ConditionCodes.Forbidden;
            var manager = new DeviceServiceConnectionManager(ToolboxSimulatorSerialNumber, null, 0, false, new TestDeviceInfo(connectionString), false);
            typeof(DeviceServiceConnectionManager).GetField("mStreamChannelFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, new StreamChannels((IFileStreamService)service.GetTransparentProxy()));
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                var requests = new FileTransferRequestDb(connection);
                requests.Add(new WcfFileTransferRequest { Type = FileTypes.FoamFile, TypeIndex = 2, DownloadFromService = true });

                // the connection loop's wrapper backs off on the denial, without marking the link
                var thrown = Assert.Throws<TargetInvocationException>(() => typeof(DeviceServiceConnectionManager).GetMethod("FlushFileTransfer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { connection }));
                Assert.Equal(ConditionCodes.Forbidden, Assert.IsType<ToolControlException>(thrown.InnerException).Condition.Condition);
                Assert.Null(requests.GetTopPriority(null));
            }
        }

        /// <summary>
        /// The Mediator as the shutdown handler sees it: the device database and no hardware layer.
        /// </summary>
        private class TestMediator : TestDeviceInfo, IMediator
        {
            public TestMediator(DbConnectionStringBuilder connectionString) : base(connectionString)
            {
            }

            public IStateManager HardwareLayer => null;
            public void SetCurrentEmployee(WcfEmployee currentEmployee) { }
            public void StartSession(LogInCompleteData logInData) { }
            public void EndSession(DateTime timeStamp) { }
            public void Shutdown() { }
        }

        [Fact]
        public void DeactivatedRequest_ClearsTheServiceAddress_AndLogsThePowerOff()
        {
            var connectionString = DeviceDatabase();
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new DeviceParametersDb(connection).UpdateSingleParameter(ParameterNamesDevice.ServiceConnection, "server1", null, 8000, null, false);
            }
            var mediator = new TestMediator(connectionString);

            try
            {
                new ShutdownHandler(mediator, new ShutdownRequestInfo(ShutdownTypes.Deactivated, "service connection")).Shutdown();
            }
            catch (Exception)
            {
                // The program ends through WPF's dispatcher, which only Windows has.
            }

            Assert.Equal(LogActions.PowerCompleted, Assert.Single(mediator.SavedLogs).Action);
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                WcfDeviceParameters parameters = new DeviceParametersDb(connection).GetDeviceParameters();
                Assert.Null(parameters.ServiceUrl);
                Assert.Equal(-1, parameters.ServicePort);
            }
        }
    }
}
