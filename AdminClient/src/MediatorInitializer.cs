using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.ServiceModel;
using AdminClient.ServiceInterface;
using Common;
using ToolControlDatabase;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    /// <summary>
    /// Connects the admin client to the chosen service and fills its own database from it, behind
    /// the mediator's status overlay: the service channel (with the admin's callbacks, which queue
    /// the service's updates until the database is filled), the connect call with the software
    /// version, the file stream channel, then empty tables filled by the DbSyncer. The outcome goes
    /// to the callback; the badge reader is started on the first run only.
    /// </summary>
    public class MediatorInitializer : IStatusOverlayProvider
    {
        public const string SOFTWARE_VERSION = "9.2.4.0";

        private readonly Mediator mMediator;
        private readonly AdminServiceConnectionInfo mConnectionInfo;
        private readonly Action<AdminMediatorServiceResults> mCallback;
        private readonly bool mIsReinitializing;
        private readonly bool mInMemoryDatabase;

        public MediatorInitializer(Mediator mediator, AdminServiceConnectionInfo connectionInfo, Action<AdminMediatorServiceResults> callback, bool isReinitializing, bool inMemoryDatabase)
        {
            mMediator = mediator;
            mConnectionInfo = connectionInfo;
            mCallback = callback;
            mIsReinitializing = isReinitializing;
            mInMemoryDatabase = inMemoryDatabase;
        }

        public event Action<string> StatusUpdated;
        public event Action Finished;

        public void Start()
        {
            var results = new AdminMediatorServiceResults();
            if (!mIsReinitializing)
            {
                results.ScannerInterfaces = new List<IDisposable> { new RFIDeasBadgeScanner(mMediator.EventManager) };
            }

            IAdminClientService service = null;
            try
            {
                StatusUpdated?.Invoke(GUIStrings.Connecting + ": " + mConnectionInfo.CommonName);
                var callbacks = new AdminServiceCallbacks(mMediator);
                service = ServiceConnector.MakeAdminChannelFactory(mConnectionInfo.ComputerName, mConnectionInfo.Port, mConnectionInfo.UseHttps, callbacks).CreateChannel();
                IAdminClientService connectingService = service;
                WcfAdminConnectionInfo connectionInfo = ServiceOperationWrapper.TryServiceOp_Exception(mMediator, ConditionLocations.Unknown,
                    () => connectingService.AdminConnect(Environment.MachineName, SOFTWARE_VERSION), true, false);
                Log.Write("Connected to service " + connectionInfo.LogInfo());
                IFileStreamService streamService = ServiceConnector.MakeStreamProxyConnection(mConnectionInfo.ComputerName, connectionInfo.ConnectionInfo.StreamingPort, mConnectionInfo.Port, mConnectionInfo.UseHttps);

                // Another version of the service brings this client's update package; the client
                // then shuts down.
                if (connectionInfo.ConnectionInfo.SoftwareVersion != SOFTWARE_VERSION)
                {
                    new UpdateFileGetter(GuiTypes.AdminClient.GetUpdateFileType(mMediator.IsLocalUserInstall), streamService).Execute();
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.IncorrectSoftwareVersion, ConditionLocations.Unknown, connectionInfo.ConnectionInfo.SoftwareVersion));
                }

                // The DbSyncer streams through the mediator's stream interface.
                mMediator.StreamInterface = streamService;
                SyncDatabase(streamService);
                callbacks.Flush();

                results.ServiceInterface = service;
                results.StreamInterface = streamService;
                results.ConnectionInfo = connectionInfo;
                results.Result = new ConditionInfo(ConditionCodes.Success, ConditionLocations.Unknown);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                (service as ICommunicationObject)?.Abort();
                results.Result = (ex as ToolControlException)?.Condition ?? new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.Unknown, ex.Message);
            }

            Finished?.Invoke();
            mCallback(results);
        }

        /// <summary>
        /// The admin's tables are made anew and filled with the service's data.
        /// </summary>
        private void SyncDatabase(IFileStreamService streamService)
        {
            if (!mInMemoryDatabase)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath((string)mMediator.DbConnectionString["Data Source"])));
            }

            using (DbConnection connection = DalFactory.GetDbConnection(mMediator.DbConnectionString))
            {
                connection.Open();
                var tableCreation = new TableCreation(connection, TableCreation.DatabaseTargets.Admin);
                tableCreation.DropAllTables();
                tableCreation.CreateDatabaseTablesFromScratch();

                var syncer = new DbSyncer(mMediator);
                syncer.StatusUpdated += status => StatusUpdated?.Invoke(status);
                syncer.SyncWithService(streamService, connection);
            }
        }
    }
}
