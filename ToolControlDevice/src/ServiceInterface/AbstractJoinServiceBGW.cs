/*
 * Runs the device's service-join process on a background worker. It opens a channel to the
 * service, sends the join request and builds the streaming proxy used by every later download. It
 * then checks the software version and downloads the license. After that it either restores from
 * the service backup or merges device and service data, and finally stores the connection details.
 * Steps fail by throwing, and OnDoWork maps the condition code returned by ServiceOperationWrapper
 * to cancellation or to DoWorkErrorHandler. User decisions arrive through overlay dialog
 * callbacks, and the worker blocks on a ManualResetEvent until a response comes. Subclasses supply
 * backup file transfers and may override the backup prompt.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.ServiceModel.Channels;
using System.Threading;
using System.Transactions;
using System.Windows;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDevice.FileManagement;
using ToolControlGUI;
using ToolControlGUI.Licensing;
using ToolControlGUI.Printer;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    [DesignerCategory("Code")] // to avoid designer failure
    public abstract class AbstractJoinServiceBGW : BackgroundWorker
    {
        protected IDeviceInfo mInfo;
        private JoinServiceInfo mJoinInfo;
        protected WcfDeviceJoinServiceInfo mServiceJoinResponseInfo;
        protected string mDeviceSerialNumber;
        private DeviceServiceConnectionManager mConnectionManager;
        /// <summary>
        /// Set once in the constructor. When true, the join stops after the version check and
        /// resumes after a restart.
        /// </summary>
        private readonly bool mRestartRequired = false;
        private IFileStreamService mStreamService;
        private bool mIsRestore;
        /// <summary>
        /// Nothing in this class sets it, so each WaitOne in ConnectToServiceAsync acts as a
        /// one-second poll interval.
        /// </summary>
        private AutoResetEvent callbackWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Enables progress reporting and cancellation, and builds the connection manager from the
        /// serial number and the join info's URL, port and HTTPS flag.
        /// </summary>
        protected AbstractJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            mJoinInfo = joinInfo;
            mDeviceSerialNumber = deviceSerialNumber;
            
            mInfo = info;
            mRestartRequired = restartRequired;

            mConnectionManager = new DeviceServiceConnectionManager(mDeviceSerialNumber, mJoinInfo.ServiceURL, 
                mJoinInfo.ServicePort, mJoinInfo.UseHttps, mInfo, false);
        }
        
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // TryServiceOp returns a condition code. A cancelled result sets e.Cancel so
            // RunWorkerCompleted reports Cancelled, and any other non-success code goes to
            // DoWorkErrorHandler.
            var result = ServiceOperationWrapper.TryServiceOp(JoinService);
            if (result == ConditionCodes.ProcessCancelled)
            {
                e.Cancel = true;
            }
            else if (result != ConditionCodes.Success)
            {
                DoWorkErrorHandler(result);
            }
        }

        /// <summary>
        /// The default throws, so the exception reaches RunWorkerCompletedEventArgs.Error;
        /// subclasses may override this to handle the code differently.
        /// </summary>
        protected virtual void DoWorkErrorHandler(ConditionCodes result)
        {
            throw new ToolControlException(new ConditionInfo(result, ConditionLocations.DoWorkServiceJoin));
        }

        /// <summary>
        /// Starts false and only becomes true when the user accepts the restore prompt; subclasses
        /// may override it.
        /// </summary>
        protected virtual bool IsRestore
        {
            get
            {
                return mIsRestore;
            }
        }

        private void JoinService()
        {
            // Checked before the backup prompt runs, so with the default getter only a subclass
            // override can show the Restore start message.
            if (IsRestore)
            {
                ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Start + ": " +
                                  ToolControlSystem.LocalizedText.GUIStrings.Restore);
            }
            else
            {
                ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Start);
            }

            var serviceInterface = mConnectionManager.GetServiceInterface();
            
            // Opened before the join request so the call uses an open channel, and so the user can
            // cancel while connecting.
            ConnectToServiceAsync((IChannel)serviceInterface);

            mServiceJoinResponseInfo = JoinServiceInitiate(serviceInterface);
            
            Log.Write(mServiceJoinResponseInfo.LogInfo());
            
            //  Make our $delicate_unwieldly$ stream proxy & connection since
            //  we depend on it at all future points.
            
            mStreamService = ServiceConnector.MakeStreamProxyConnection(
                    mJoinInfo.ServiceURL,
                    mServiceJoinResponseInfo.ConnectionInfo.StreamingPort,
                    mJoinInfo.ServicePort,
                    mJoinInfo.UseHttps);

            //  Handle getting updated software, if needed.
            if (!HandleSoftwareCompatibility(mServiceJoinResponseInfo))
            {
                // On a mismatch, credentials have already been stored and the update dialog
                // published; throwing ends this run with PendingSoftwareUpdate while that dialog
                // stays open.
                throw new ToolControlException(
                    new ConditionInfo(
                        ConditionCodes.PendingSoftwareUpdate,
                        ConditionLocations.DoWorkServiceJoin));
            }

            //  If we were asked to restart, end this routine (to do this, we throw an unhandled exception).
            //  We continue the join after the restart in a simulated join service operation.
            if (mRestartRequired)
            {
                // Saves credentials and shows the restart message before throwing, so the join can
                // resume from the database after the acknowledged restart.
                RestartToLeaveOldService();
                throw new ToolControlException(
                    new ConditionInfo(
                        ConditionCodes.RestartRequired,
                        ConditionLocations.DoWorkServiceJoin));
            }

            // False covers a null license and any failure other than unauthorized access, which
            // throws its own code inside DownloadLicenseFile.
            if (!DownloadLicenseFile())
            {
                throw new ToolControlException(
                    new ConditionInfo(
                        ConditionCodes.DeviceLicenseInvalid,
                        ConditionLocations.DoWorkServiceJoin));
            }

            // Delete device key file (it is cached in memory after it is retrieved)
            DeviceKeyGetter.Delete();
       
            bool cancelled = false;
            // The dialog callbacks run later on another thread, so the worker blocks here. The
            // cancel flag is written before the event is set, so it is current when WaitOne
            // returns.
            var proceedEvent = new ManualResetEvent(false);
            ProcessServiceResponse(() => { cancelled = true; }, proceedEvent);
            proceedEvent.WaitOne();
            if (cancelled)
            {
                // Only reached when the user declines both restore and replace.
                throw new ToolControlException(
                    new ConditionInfo(
                        ConditionCodes.ProcessCancelled,
                        ConditionLocations.DownloadFromServiceBackupGUI));
            }
            
            //  If the user requested a restore, we're done processing.
            //  They want to download and overwrite everything from backup.
            if (IsRestore)
            {
                // A restore skips the merge steps and the backup bookkeeping below.
                DownloadFromServiceBackup();
            }
            else // Otherwise the user wants to merge and replace the best data from both device and service.
            {
                //  At this point we are preparing to sync the service and this device.
                SyncDeviceDataWithService(serviceInterface);

                //  Record off the fact that important tables will need to 
                //    be backed up later in the session
                AddPendingUpdateForBackups();
                
                //  Let the parent class decide how it wants to queue
                //    up file transfers for backups
                AddFileTransferRequestsForBackups();
            }

            // Download the device key
            DeviceKeyGetter.DownloadFromService(mStreamService);

            // Runs last, so connection details are saved only after every earlier step has
            // succeeded.
            StoreServiceInfoAfterConnect();
        }

        // Protected because it can be overridden
        protected virtual void ProcessServiceResponse(Action cancelCallback, ManualResetEvent proceedEvent)
        {
            // Overrides must eventually set proceedEvent, or the worker stays blocked in
            // JoinService. Without a backup, the join proceeds at once as a merge.
            if (mServiceJoinResponseInfo.BackupIsAvailable)
            {
                ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Backup + ": " +
                                  ToolControlSystem.LocalizedText.GUIStrings.Available);

                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                    new DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Backup + ": " +
                                        ToolControlSystem.LocalizedText.GUIStrings.Restore,
                        mInfo,
                        (response) => OnBackupRestoreResponse(response, cancelCallback, proceedEvent),
                        ToolControlSystem.LocalizedText.GUIStrings.Yes,
                        ToolControlSystem.LocalizedText.GUIStrings.No));
            }
            else
            {
                proceedEvent.Set();
            }
        }

        /// <summary>
        /// Yes selects restore. No moves on to a second prompt asking whether to replace the
        /// backup, carrying the same callback and event along.
        /// </summary>
        private void OnBackupRestoreResponse(bool response, Action cancelCallback, ManualResetEvent proceedEvent)
        {
            if (response)
            {
                mIsRestore = true;
                ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Backup + ": " +
                                  ToolControlSystem.LocalizedText.GUIStrings.Restore);
                proceedEvent.Set();
            }
            else
            {
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                    new DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Backup + ": " +
                                        ToolControlSystem.LocalizedText.GUIStrings.Replace,
                        mInfo,
                        (response2) => OnBackupReplaceResponse(response2, cancelCallback, proceedEvent),
                        ToolControlSystem.LocalizedText.GUIStrings.Yes,
                        ToolControlSystem.LocalizedText.GUIStrings.No));
            }
        }

        /// <summary>
        /// Yes continues as a merge, and No invokes the cancel callback; either way the event is
        /// set so the worker wakes.
        /// </summary>
        private void OnBackupReplaceResponse(bool response, Action cancelCallback, ManualResetEvent proceedEvent)
        {
            if (response)
            {
                ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Backup + ": " +
                                  ToolControlSystem.LocalizedText.GUIStrings.Replace);
            }
            else
            {
                cancelCallback();
            }

            proceedEvent.Set();
        }

        /// <summary>
        /// Opens the WCF channel asynchronously and checks about once a second, so CancelAsync can
        /// stop a slow connect by throwing OperationCanceledException. EndOpen rethrows any error
        /// raised by the open.
        /// </summary>
        private void ConnectToServiceAsync(IChannel serviceChannel)
        {
            ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.ServiceConnection + ": " +
                              ToolControlSystem.LocalizedText.GUIStrings.Connecting);
            
            var ar = serviceChannel.BeginOpen(null, null);
            
            while (!ar.IsCompleted)
            {
                if (CancellationPending)
                {
                    Log.Write(Log.Type.Operation, "User cancelled join service process");
                    throw new OperationCanceledException("User cancelled operation");
                }
                
                callbackWaitHandle.WaitOne(1000); // Wait up to 1 second on each loop iteration
            }
            
            serviceChannel.EndOpen(ar);
        }
        
        private WcfDeviceJoinServiceInfo JoinServiceInitiate(IDeviceService serviceInterface)
        {
            ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.ServiceConnection + ": " +
                              ToolControlSystem.LocalizedText.GUIStrings.JoinRequest);

            // Credential type 0 sends the badge and no hashed login; any other value sends the
            // user name and the hashed login.
            return serviceInterface.JoinServiceStart(
                mDeviceSerialNumber, 
                "9.2.4.0",
                mJoinInfo.CredentialType,
                mJoinInfo.CredentialType == 0 ? mJoinInfo.BadgeCredential : mJoinInfo.UserNameCredential,
                mJoinInfo.CredentialType == 0 ? null : mJoinInfo.HashedUserLogin);
        }

        /// <summary>
        /// An exact string match with the device version passes. Otherwise credentials are saved
        /// for resuming, the installer is downloaded, an update dialog is published, and false is
        /// returned.
        /// </summary>
        private bool HandleSoftwareCompatibility(WcfDeviceJoinServiceInfo serviceJoinResponse)
        {
            if (serviceJoinResponse.ConnectionInfo.SoftwareVersion == "9.2.4.0")
            {
                Log.Write("Software version 9.2.4.0 matches service");
                return true;
            }

            Log.Write("Service software version " + serviceJoinResponse.ConnectionInfo.SoftwareVersion +
                      " does not match device version 9.2.4.0");


            // Stored before the download so the join can resume from the database once the update
            // is installed.
            StoreCredentialsForRestart();

            DownloadSoftwareUpdate(serviceJoinResponse.ConnectionInfo.SoftwareVersion);

            return false;
        }

        private void RestartToLeaveOldService()
        {
            Log.Write("Initiating required restart");

            StoreCredentialsForRestart();

            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new MessageOverlayVM(
                    "*A restart is required to continue the service join process.  " +
                    "The process will automatically resume.", mInfo, OnRequiredRestartAcknowledged));
        }

        /// <summary>
        /// Acknowledging the message requests a window reinitialization with default info.
        /// </summary>
        private void OnRequiredRestartAcknowledged()
        {
            Log.Write("User input");
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo());
        }
        
        /// <summary>
        /// The resume data is written in one transaction; if Complete is not reached, the scope
        /// rolls back when disposed.
        /// </summary>
        private void StoreCredentialsForRestart()
        {
            Log.Write("Saving join info to database to resume after software update or required restart");

            using (var transactionScope = new TransactionScope())
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                DeviceServiceResumeJoin.StoreCredentialsForRestart(mJoinInfo, dbConnection, mInfo.DeviceLocation.Id);
                transactionScope.Complete();
            }
            
            Log.Write("DONE Saving join info to database to resume after software update or required restart");
        }

        
        /// <summary>
        /// Same transaction pattern as StoreCredentialsForRestart, but stores the info used for
        /// later connects.
        /// </summary>
        private void StoreServiceInfoAfterConnect()
        {
            Log.Write("Saving connection info to database");

            using (var transactionScope = new TransactionScope())
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                DeviceServiceResumeJoin.StoreCredentialsForConnect(mJoinInfo, dbConnection, mInfo.DeviceLocation.Id);
                transactionScope.Complete();
            }

            Log.Write("DONE Saving connection info to database");
        }

        
        /// <summary>
        /// Only the device parameters table is flagged here; files are left to
        /// AddFileTransferRequestsForBackups.
        /// </summary>
        private void AddPendingUpdateForBackups()
        {
            //  Initial tables that we will always upload
            
            Log.Write("Adding PendingUpdate for backups");
            
            ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Backup + ": " +
                              ToolControlSystem.LocalizedText.GUIStrings.Parameters);
            
            //    Parameters
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                new DeviceParametersDb(dbConnection)
                    .AddPendingUpdate();
            }
            
            
            Log.Write("DONE");
        }

        /// <summary>
        /// Triggers file transfer requests for files to backup/upload, if applicable 
        /// </summary>
        protected virtual void AddFileTransferRequestsForBackups()
        {
            ;// nop
        }
        
        private void DownloadSoftwareUpdate(string newSoftwareVersion)
        {
            ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Downloading + ": " + 
                              ToolControlSystem.LocalizedText.GUIStrings.SoftwareUpdate + " (" + newSoftwareVersion + ")");

            Log.Write("Downloading software update " + newSoftwareVersion);

            // Tablet GUIs fetch the tablet installer and every other GUI type fetches the device
            // update. The fetch finishes before the dialog is published.
            new UpdateFileGetter(
                    mInfo.GuiType == GuiTypes.Tablet ? FileTypes.TabletUpdateInstaller : FileTypes.UpdateDevice,
                    mStreamService)
                .Execute();

            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM(
                string.Format(GUIStrings.VerifySoftwareUpdate, "9.2.4.0", newSoftwareVersion), mInfo,
                (x) => OnSoftwareUpdateResponse(x, newSoftwareVersion)));
        }

        /// <summary>
        /// Runs from the dialog callback after the worker has already thrown. Accepting requests a
        /// shutdown with FileTypes.UpdateDevice as the file type; declining lets the join end as a
        /// failure. Exceptions are logged, not rethrown.
        /// </summary>
        private void OnSoftwareUpdateResponse(bool response, string updateVersion)
        {
            try
            {
                if (response)
                {
                    Log.Write("Update accepted");
                    mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(
                        new ShutdownRequestInfo("Join Service", updateVersion, FileTypes.UpdateDevice));
                }
                else
                {
                    Log.Write("Update NOT accepted, will let process continue to failure");
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        private bool DownloadLicenseFile()
        {
            ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.License + ": " +
                              ToolControlSystem.LocalizedText.GUIStrings.Downloading);
            try
            {
                // Success means the service returned a non-null license.
                return new LicenseGetter(mStreamService, mInfo.GuiType).ForceGetFromService() != null;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Write(e);
                // Unauthorized access gets its own condition code instead of the generic
                // invalid-license failure.
                throw new ToolControlException(new ConditionInfo(ConditionCodes.DeviceLicenseUnauthorized,
                    ConditionLocations.DoWorkServiceJoin));
            }
            catch (Exception e)
            {
                // Any other failure is logged, and the method then returns false.
                Log.Write(e);
            }
            return false;
        }

        /// <summary>
        /// Backup files are fetched first through the subclass hook. Clearing tables and restoring
        /// from the service then share one transaction, so a failed restore also rolls back the
        /// clearing.
        /// </summary>
        private void DownloadFromServiceBackup()
        {
            DownloadFilesFromBackup(mStreamService);

            using (var transactionScope = new TransactionScope())
            {
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();

                    ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Restore + ": " + ToolControlSystem.LocalizedText.GUIStrings.Preparing);

                    var prepper = new DevicePreServiceJoinPrepper();
                    prepper.ClearTablesBeforeSync(dbConnection,
                        mServiceJoinResponseInfo.JoiningEmployeeId,
                        mDeviceSerialNumber,
                        mServiceJoinResponseInfo.JoiningLocationId,
                        false);

                    ReportProgress(0, ToolControlSystem.LocalizedText.GUIStrings.Restore + ": " + ToolControlSystem.LocalizedText.GUIStrings.Downloading);
                    new DbSyncerRestore(mInfo, mServiceJoinResponseInfo.JoiningLocationId).SyncWithService(mStreamService, dbConnection);
                }

                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Handles backup download from service.
        /// </summary>
        /// <param name="streamInterface"></param>
        protected virtual void DownloadFilesFromBackup(IFileStreamService streamInterface)
        {
            ;//nop
        }
        
        /// <summary>
        /// Runs the merge in stages, each with its own connection. First it prepares and remaps in
        /// one transaction and syncs sub-locations. It then clears and downloads tables without a
        /// transaction, syncs part numbers, drawer pockets and tools, and finally updates
        /// DeviceTool.
        /// </summary>
        private void SyncDeviceDataWithService(IDeviceService serviceInterface)
        {
            ReportProgress(0, GUIStrings.Synchronization + ": " + GUIStrings.Preparing);

            var prepper = new DevicePreServiceJoinPrepper();

            using (var transactionScope = new TransactionScope())
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                prepper.SyncPrep(dbConnection, mServiceJoinResponseInfo.JoiningEmployeeId, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache);

                prepper.DeviceRemap(dbConnection, mDeviceSerialNumber,
                    mServiceJoinResponseInfo.JoiningLocationId,
                    mServiceJoinResponseInfo.JoiningToolId,
                    mServiceJoinResponseInfo.JoiningSerialNumber,
                    mServiceJoinResponseInfo.JoiningEmployeeId,
                    mInfo.UserDefinedFieldCache);

                // Adopts the serial number from the join response, keeping the current one when
                // the response has none. The table clearing below uses this updated value.
                mDeviceSerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber ?? mDeviceSerialNumber;

                prepper.JoiningEmployeeOverwrite(dbConnection, mServiceJoinResponseInfo.JoiningEmployeeId,
                    mServiceJoinResponseInfo.JoiningLocationId);

                transactionScope.Complete();
            }

            ReportProgress(0, GUIStrings.Synchronization + ": " + GUIStrings.SubLocations);
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var subLocationSyncer = new DeviceSubLocationSyncer();
                var joiningLocationId = mServiceJoinResponseInfo.JoiningLocationId;
                var deviceInfo = subLocationSyncer.GetSubLocationSyncInfo(dbConnection, joiningLocationId);
                // Null means there is nothing to send, so the service call and the remap are
                // skipped.
                if (deviceInfo != null)
                {
                    Log.Write(string.Format("Sending {0} sublocations to service for sync", deviceInfo.SubLocations.Count));
                    var serviceInfo = serviceInterface.SyncSubLocations(deviceInfo);
                    Log.Write("Remapping sub locations after service sync");
                    using (var remapScope = new TransactionScope())
                    {
                        // The connection was opened outside this scope, so it is enlisted
                        // explicitly to make the remap part of the transaction.
                        dbConnection.EnlistTransaction(Transaction.Current);
                        subLocationSyncer.RemapSubLocations(dbConnection, serviceInfo.SubLocations);
                        remapScope.Complete();
                    }
                }
                else
                {
                    Log.Write("No sub locations to sync");
                }
            }

            // Tables sync block #1
            ReportProgress(0, GUIStrings.Database + ": " + GUIStrings.Preparing);
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // DO NOT wrap this call in a Transaction because it will not use the available connection while
                // processing UPDATE. Instead, open the connection explicitly since we are not using the DataUpdater
                prepper.ClearTablesBeforeSync(dbConnection,
                    mServiceJoinResponseInfo.JoiningEmployeeId,
                    mDeviceSerialNumber,
                    mServiceJoinResponseInfo.JoiningLocationId,
                    true);
            }

            ReportProgress(0, GUIStrings.Database + ": " + GUIStrings.Downloading);
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // DO NOT wrap this call in a Transaction because it will not use the available connection while
                // processing UPDATE. Instead, open the connection explicitly since we are not using the DataUpdater
                new DbSyncerMerge(mInfo, mServiceJoinResponseInfo.JoiningEmployeeId,
                        mServiceJoinResponseInfo.JoiningLocationId)
                    .SyncWithService(mStreamService, dbConnection);
            }

            // Tables sync block #2
            ReportProgress(0, GUIStrings.Synchronization + ": " + GUIStrings.PartNumbers);
            new DevicePartNumberSyncer().SyncWithService(serviceInterface, mInfo.DbConnectionString, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache);

            // Drawer syncing runs only when the location type has drawers. Drawers 1 through 14
            // each get one call, reporting progress such as "Synchronization: Pockets (Drawer: 3)"
            // in localized words.
            if (mInfo.DeviceLocation.LocationType.HasDrawers())
            {
                var drawerSyncer = new DeviceDrawerSyncer();
                for (var drawerNumber = 1; drawerNumber <= 14; drawerNumber++)
                {
                    ReportProgress(0, string.Format("{0}: {1} ({2}: {3})",
                        GUIStrings.Synchronization, GUIStrings.Pockets, GUIStrings.Drawer, drawerNumber));

                    drawerSyncer.SyncWithService(serviceInterface, mInfo.DbConnectionString,
                        mServiceJoinResponseInfo.JoiningEmployeeId,
                        mServiceJoinResponseInfo.JoiningLocationId, drawerNumber, mInfo.UserDefinedFieldCache);
                }
            }

            Log.Write("About to abandon pre-existing tools on service");
            ReportProgress(0, GUIStrings.Transfer + ": " + GUIStrings.Tools);
            // Pre-existing tools on the service are abandoned, passing the joining employee id,
            // before the inventory sync below runs.
            serviceInterface.AbandonTools(false, mServiceJoinResponseInfo.JoiningEmployeeId);

            ReportProgress(0, GUIStrings.Synchronization + ": " + GUIStrings.Inventory);
            var toolSyncer = new DeviceToolSyncer();
            toolSyncer.SyncWithService(
                serviceInterface,
                mInfo.DbConnectionString,
                mServiceJoinResponseInfo.JoiningEmployeeId,
                mInfo.UserDefinedFieldCache);
            
            // Update DeviceTool from ToolLog
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // The last merge step, scoped to the joining location and run after the tool sync.
                prepper.DeviceToolFixupPostJoin(dbConnection, mServiceJoinResponseInfo.JoiningLocationId);
            }
        }
    }
}
