/*
 * Keeps a device connected to a WCF device service and pushes locally queued data to it from one
 * background thread. The constructor builds the duplex channel factory and three one-shot timers
 * and, in auto-connect mode, starts BackgroundProcess. That loop connects if needed, runs the
 * post-connection license and key download, flushes pending updates, event logs and file
 * transfers, then sleeps in Monitor.Wait on mLockObject. Timers, aggregator events, TryConnect and
 * Dispose wake it with Monitor.Pulse on that same lock, and mCancel ends it. Each flush path has
 * its own randomized back-off timer and reports into a shared per-location error table that
 * switches the device's CommunicationError status on or off.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using ToolControlDatabase;
using ToolControlDatabase.UpdateManagers;
using ToolControlDevice.FileManagement;
using ToolControlGUI;
using ToolControlGUI.Licensing;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Shared.FileManagement;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Timer = System.Timers.Timer;
using Update = ToolControlDatabase.Update;
using static ToolControlGUI.ServiceInterface.ServiceOperationWrapper;

namespace ToolControlDevice.ServiceInterface
{
  public class DeviceServiceConnectionManager
  {
    /// <summary>
    /// The current duplex channel. ConnectToService replaces it on every connection attempt, and
    /// GetServiceInterface creates it lazily. All flush methods call through it, so a connection
    /// must have set it before they run.
    /// </summary>
    public IDeviceService DeviceService { get; private set; }
    public IFileStreamService StreamService
    {
      // Each read creates a new channel from mStreamChannelFactory. ConnectToService builds that
      // factory only after the service answers Connect, so this must not be read before a
      // successful Connect.
      get { return mStreamChannelFactory.CreateChannel(); }
    }

    public bool IsConnected
    {
      get
      {
        return mIsConnected;
      }

      // Hub for connection state changes. OnChannelClosed, ConnectToService and
      // ConnectToServiceWrapConditions all go through here, so every transition gets the same side
      // effects.
      private set
      {
        mIsConnected = value;
        // Side effects run only for instances built with immediateConnect. The constructor's own
        // IsConnected = false runs before mAutoConnectionMode is assigned, so at that point it
        // only stores the value.
        if (mAutoConnectionMode)
        {
          // Any state change, up or down, cancels both back-off waits and clears their flags. A
          // fresh connection therefore retries file transfers, updates and event logs at once
          // instead of waiting out an older back-off.
          mFileTransferWaitTimer?.Stop();
          mFileTransferConditionWaitActive = false;
          mPendingUpdateEventLogWaitTimer?.Stop();
          mPendingUpdateEventLogConditionWaitActive = false;

          // Connected stops reconnect attempts. Disconnected arms the one-shot retry timer, which
          // pulses the background loop when it fires.
          if (value)
          {
            mRetryTimer?.Stop();
          }
          else
          {
            mRetryTimer?.Start();
          }

          // Records a status change for the device's own tool id through ToolChangeLocalUpdater,
          // with clearing true on connect and false on disconnect. Any exception here is logged
          // and swallowed, including one from a device whose ToolId has no value, so the state
          // change itself still completes.
          try
          {
            List<WcfToolChangeUpdate> requests = new List<WcfToolChangeUpdate>();
            requests.Add(new WcfToolChangeUpdate(
              mInfo.Device.ToolId.Value,
              null,
              null,
              new WcfToolStatusUpdate[]
              {
                new WcfToolStatusUpdate(
                  new WcfToolStatus()
                  {
                    DateApplied = DateTime.UtcNow,
                    ToolID = mInfo.Device.ToolId.Value,
                    StatusID = 17
                  },
                  null,
                  clearing: value)
              }
              ));

            new ToolControlGUI.Tools.ToolChangeLocalUpdater(requests, mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString, true);
          }
          catch (Exception ex)
          {
            Common.Log.Write(ex);
          }
        }
      }
    }
    /// <summary>
    /// Backing field for IsConnected. OnDateChangedEvent reads it directly, which skips the
    /// property.
    /// </summary>
    bool mIsConnected = false;

    private DuplexChannelFactory<IDeviceService> mChannelFactory;
    private ChannelFactory<IFileStreamService> mStreamChannelFactory;
    /// <summary>
    /// Set on each successful connect. It is cleared only after both the license and the device key
    /// downloads succeed, so a failure in either is retried on the next loop pass.
    /// </summary>
    private bool mPostConnectionDownloadPending;
    /// <summary>
    /// Passed into the channel factory so that service-to-device callbacks reach ServiceCallbacks.
    /// Its error reports land in UpdateCommunicationError.
    /// </summary>
    private IDeviceServiceCallback mCallbackHandler;
    private readonly IDeviceInfo mInfo;
    private readonly string mSerialNumber;
    private readonly string mServiceName;
    private readonly int mServicePort;
    private readonly bool mUseHttps;
    /// <summary>
    /// Fixed at construction from immediateConnect. It gates the background thread, the
    /// log-rollover subscription and every side effect in the IsConnected setter.
    /// </summary>
    private readonly bool mAutoConnectionMode;
    /// <summary>
    /// Initial interval for all three timers. The two back-off timers later have their interval
    /// replaced by a random 120 to 299 seconds.
    /// </summary>
    private const double RETRY_CONNECT_INTERVAL_MILLISECONDS = 30000;
    private Timer mRetryTimer;

    private Timer mFileTransferWaitTimer;
    /// <summary>
    /// Back-off flags are set on the loop thread and cleared from timer threads, hence volatile.
    /// While a flag is true, its flush path is skipped and the loop may sleep even though data of
    /// that kind is pending.
    /// </summary>
    private volatile bool mPendingUpdateEventLogConditionWaitActive = false;
    private Timer mPendingUpdateEventLogWaitTimer;
    private volatile bool mFileTransferConditionWaitActive = false;

    /// <summary>
    /// Set by the first failed connection attempt and never cleared in this class, so that branch
    /// of ConnectToServiceWrapConditions runs at most once per instance.
    /// </summary>
    private bool mInitialConnectionAttemptMade = false;
    /// <summary>
    /// Monitor used to put the background loop to sleep and wake it. The only work done while
    /// holding it is the pending-data check and the wait itself.
    /// </summary>
    private readonly object mLockObject = new object();
    /// <summary>
    /// Result of the last connection attempt. It is fed back into TryServiceOp, checked for
    /// DeactivatedDevice, and compared to Success to choose the time-sync argument.
    /// OnLogRolloverEvent resets it to Success.
    /// </summary>
    private ConditionCodes mLastConnectionAttemptResultCode = ConditionCodes.Success;
    /// <summary>
    /// Stops BackgroundProcess, FlushDataToService and FlushPendingUpdates. Dispose, a deactivation
    /// result and a software version mismatch set it, and nothing in this class clears it.
    /// </summary>
    private volatile bool mCancel = false;
    /// <summary>
    /// Service version that has already triggered an update download. A later mismatch to the same
    /// version skips the download, and a connect with a matching version clears it.
    /// </summary>
    private string mSoftwareUpdatePending;

    /// <summary>
    /// When validation fails the constructor returns early, leaving no channel factory, timers or
    /// subscriptions. That is why timers are touched with ?. elsewhere. The port check is
    /// inclusive: 0 and 65535 pass, while -1 or 70000 make the instance go idle.
    /// </summary>
    public DeviceServiceConnectionManager(string serialNumber, string serviceUrl, int servicePort, bool useHttps, IDeviceInfo info, bool immediateConnect = true)
    {
      mInfo = info;
      mSerialNumber = serialNumber;
      IsConnected = false;
      if (string.IsNullOrWhiteSpace(serialNumber) || string.IsNullOrWhiteSpace(serviceUrl) || servicePort < 0 || servicePort > 65535)
      {
        Common.Log.Write("Parameters do not support service connection, going idle");
        return;
      }

      mServiceName = serviceUrl;
      mServicePort = servicePort;
      mUseHttps = useHttps;
      //Create Service Callback Handler
      mCallbackHandler = new ServiceCallbacks(mInfo, serialNumber,
                                              (cLoc, cInfo) => UpdateCommunicationError(cLoc, cInfo));
      //Subscribe to Events
      mInfo.EventManager.GetEvent<ServiceConnectionPulseEvent>().Subscribe(OnEventOrFileRequestUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
      // This and the neighbouring subscriptions share one handler that pulses the loop while
      // connected. They are delivered on a background thread and subscribed with
      // keepSubscriberReferenceAlive true, so the aggregator holds this instance until Dispose
      // unsubscribes.
      mInfo.EventManager.GetEvent<EventUpdateEvent>().Subscribe(OnEventOrFileRequestUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
      mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Subscribe(OnEventOrFileRequestUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
      // No ThreadOption is given, so date changes run on the publisher's thread. They resync the
      // clock only while connected.
      mInfo.EventManager.GetEvent<ToolControlSystem.Events.DateChangedEvent>().Subscribe(OnDateChangedEvent);

      mChannelFactory = ServiceConnector.MakeDeviceChannelFactory(serviceUrl, servicePort, useHttps, mCallbackHandler);

      // All three timers are one-shot (AutoReset false). Each fires once per Start, and the code
      // that needs another wait starts it again explicitly.
      mRetryTimer = new Timer(RETRY_CONNECT_INTERVAL_MILLISECONDS);
      mRetryTimer.Elapsed += OnRetryTimeoutExpired;
      mRetryTimer.AutoReset = false;

      mFileTransferWaitTimer = new Timer(RETRY_CONNECT_INTERVAL_MILLISECONDS);
      mFileTransferWaitTimer.Elapsed += OnFileTransferConditionWaitTimeoutExpired;
      mFileTransferWaitTimer.AutoReset = false;

      mPendingUpdateEventLogWaitTimer = new Timer(RETRY_CONNECT_INTERVAL_MILLISECONDS);
      mPendingUpdateEventLogWaitTimer.Elapsed += OnPendingUpdateEventLogWaitTimerExpired;
      mPendingUpdateEventLogWaitTimer.AutoReset = false;

      mAutoConnectionMode = immediateConnect;
      // Without immediateConnect no thread ever waits on mLockObject, so pulses from TryConnect,
      // the timers or events do nothing and no connection is made.
      if (immediateConnect)
      {
        Common.Log.Write("Starting backgroundprocess to connect to service");
        //Process Intentionally Unreferenced so GC doesn't clean it up
        Thread bgProcessThread = new Thread(BackgroundProcess);
        bgProcessThread.IsBackground = true;
        bgProcessThread.Name = "ServiceConnectionBackgroundThread";
        bgProcessThread.Start();
        // Only auto-connect instances subscribe to log rollover, which resets the last connection
        // result.
        Common.Log.LogRolloverEvent += OnLogRolloverEvent;
      }
      else
      {
        Common.Log.Write("Immediate connect was NOT requested");
      }
    }

    /// <summary>
    /// Makes the next connection attempt pass true to TimeSyncWithService, the same value a
    /// previous successful attempt gives.
    /// </summary>
    private void OnLogRolloverEvent()
    {
      mLastConnectionAttemptResultCode = ConditionCodes.Success;
    }

    /// <summary>
    /// Timers and subscriptions are detached first, so nothing else pulses the loop once shutdown
    /// starts. mCancel is set before the final pulse so the woken loop sees it, closes the channel
    /// if connected, and returns. Removing the log-rollover handler when it was never added is a
    /// no-op for C# events.
    /// </summary>
    public void Dispose()
    {
      mCancel = true;
      Common.Log.LogRolloverEvent -= OnLogRolloverEvent;
      if (mRetryTimer != null)
      {
        mRetryTimer.Stop();
        mRetryTimer.Elapsed -= OnRetryTimeoutExpired;
        mRetryTimer = null;
      }
      if (mFileTransferWaitTimer != null)
      {
        mFileTransferWaitTimer.Stop();
        mFileTransferWaitTimer.Elapsed -= OnFileTransferConditionWaitTimeoutExpired;
        mFileTransferWaitTimer = null;
      }
      if (mPendingUpdateEventLogWaitTimer != null)
      {
        mPendingUpdateEventLogWaitTimer.Stop();
        mPendingUpdateEventLogWaitTimer.Elapsed -= OnPendingUpdateEventLogWaitTimerExpired;
        mPendingUpdateEventLogWaitTimer = null;
      }
      if (mInfo != null)
      {
        mInfo.EventManager.GetEvent<EventUpdateEvent>().Unsubscribe(OnEventOrFileRequestUpdate);
        mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Unsubscribe(OnEventOrFileRequestUpdate);
        mInfo.EventManager.GetEvent<ServiceConnectionPulseEvent>().Unsubscribe(OnEventOrFileRequestUpdate);
        mInfo.EventManager.GetEvent<ToolControlSystem.Events.DateChangedEvent>().Unsubscribe(OnDateChangedEvent);
      }

      mCallbackHandler = null;

      // A pulse wakes the loop only if it is inside Monitor.Wait. Otherwise the loop reaches its
      // mCancel check on its own, and the wait condition also requires !mCancel, so it will not go
      // back to sleep.
      lock (mLockObject)
      {
        Monitor.Pulse(mLockObject);
      }
    }

    /// <summary>
    /// Wakes the background loop for an immediate pass. The loop connects only if not already
    /// connected, then flushes.
    /// </summary>
    public void TryConnect()
    {
      lock (mLockObject)
      {
        Monitor.Pulse(mLockObject);
      }
    }

    /// <summary>
    /// Fires once per Start, 30 seconds after a failed pass re-armed it. It does nothing if a
    /// connection came up meanwhile or shutdown began.
    /// </summary>
    private void OnRetryTimeoutExpired(object sender, ElapsedEventArgs e)
    {
      if (!IsConnected && !mCancel)
      {
        lock (mLockObject)
        {
          Monitor.Pulse(mLockObject);
        }
      }
    }

    /// <summary>
    /// Clears the flag before pulsing, so the woken loop treats pending file transfers as eligible
    /// again. When disconnected no pulse is sent, because the loop is already paced by the retry
    /// timer.
    /// </summary>
    private void OnFileTransferConditionWaitTimeoutExpired(object sender, ElapsedEventArgs e)
    {
      mFileTransferConditionWaitActive = false;
      if (IsConnected)
      {
        lock (mLockObject)
        {
          Monitor.Pulse(mLockObject);
        }
      }
    }

    /// <summary>
    /// Same as the file-transfer back-off handler, but for the pending-update and event-log path.
    /// </summary>
    private void OnPendingUpdateEventLogWaitTimerExpired(object sender, ElapsedEventArgs e)
    {
      mPendingUpdateEventLogConditionWaitActive = false;
      if (IsConnected)
      {
        lock (mLockObject)
        {
          Monitor.Pulse(mLockObject);
        }
      }
    }

    /// <summary>
    /// Creates the channel lazily and wires the same Closed/Faulted handler ConnectToService uses.
    /// Returns null and logs an error when the constructor went idle and built no factory.
    /// </summary>
    public IDeviceService GetServiceInterface()
    {
      if (DeviceService == null)
      {
        if (mChannelFactory != null)
        {
          DeviceService = mChannelFactory.CreateChannel();
          ((ICommunicationObject)DeviceService).Closed += OnChannelClosed;
          ((ICommunicationObject)DeviceService).Faulted += OnChannelClosed;
        }
        else
        {
          Common.Log.Write(Common.Log.Type.Error, "Channel factory does not exist");
        }
      }

      return DeviceService;
    }


    /// <summary>
    /// Runs on the thread started in the constructor for the instance's lifetime. Each pass
    /// connects if needed, downloads, flushes, then waits for a pulse. Exceptions from
    /// ConnectToService are absorbed by ConnectToServiceWrapConditions, and each flush path has its
    /// own handlers.
    /// </summary>
    private void BackgroundProcess()
    {
      while (true)
      {
        if (mCancel)
        {
          Common.Log.Write("Service connection background process exiting");
          try 
          {
            // The Closed/Faulted handlers are removed before Close, so closing does not run
            // OnChannelClosed and its IsConnected side effects during shutdown.
            if(IsConnected)
            {
              Common.Log.Write("Channel closing ...");
              ICommunicationObject commObject = (ICommunicationObject)DeviceService;
              commObject.Faulted -= OnChannelClosed;
              commObject.Closed -= OnChannelClosed;
              commObject.Close();
              Common.Log.Write("Channel closed");
            }
            else
            {
              Common.Log.Write("Channel not connected");
            }
          }
          catch(Exception ex)
          {
            Common.Log.Write(ex);
          }
          return;
        }
        else
        {
          if (!IsConnected)
          {
            ConnectToServiceWrapConditions();
          }

          // Checked again because the connection attempt just above may have succeeded.
          if (IsConnected)
          {
            PostConnectionDownloadWrapConditions();
            FlushDataToService();
          }
          else
          {
            // A failed attempt re-arms the one-shot retry timer, so the next try comes 30 seconds
            // later unless something else pulses first.
            mRetryTimer?.Start();
          }

          // The loop waits unless cancelled, or when it is disconnected, or nothing is pending. It
          // also waits when each pending kind is either absent or in back-off. Example: pending is
          // only FileTransfer and the file back-off is active, so both groups hold and it waits.
          // Pending is FileTransfer with no back-off, so the first group fails and the loop runs
          // again at once. The check is made under the lock, so a pulse that arrived during
          // flushing is covered by re-reading the database here.
          lock (mLockObject)
          {
            DeviceDataToServicePendingValues pending = IsAnyDataPending();
            if (!mCancel &&
              (!IsConnected || pending == 0 ||          //Always wait if not connected or if no data is available
              (mFileTransferConditionWaitActive || !pending.HasFlag(DeviceDataToServicePendingValues.FileTransfer)) &&  //Always wait if file transfers pending but file wait timer is active
              (mPendingUpdateEventLogConditionWaitActive || !pending.HasFlag(DeviceDataToServicePendingValues.NonFileTransfer)))) //Always wait if event logs or updates pending but update wait timer is active
            {
              // No timeout: only a pulse from a timer, an event handler, TryConnect or Dispose
              // ends this wait.
              Monitor.Wait(mLockObject);
            }
          }
        }

      }
    }

    /// <summary>
    /// Runs on every pass while connected but does work only after a new connection. If either
    /// download throws, the exception is logged, the flag stays set, and both downloads run again
    /// on the next pass.
    /// </summary>
    private void PostConnectionDownloadWrapConditions()
    {
      if (mPostConnectionDownloadPending)
      {
        try
        {
          // A non-null license publishes a refresh event. The device key download then runs
          // regardless of the license result.
          var license = new LicenseGetter(mInfo.StreamInterface, mInfo.GuiType).ForceGetFromService();
          if (license != null)
          {
            mInfo.EventManager.GetEvent<LicenseRefreshedEvent>().Publish(null);
          }

          DeviceKeyGetter.DownloadFromService(mInfo.StreamInterface);
          mPostConnectionDownloadPending = false;
        }
        catch (ToolControlException ex)
        {
          Common.Log.Write(ex);
        }
        catch (Exception ex)
        {
          Common.Log.Write(ex);
        }
      }

    }

    /// <summary>
    /// Opens its own short-lived database connection. The result is a flags value that separates
    /// file transfers from other pending data, and 0 means nothing is pending.
    /// </summary>
    private DeviceDataToServicePendingValues IsAnyDataPending()
    {
      using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
      {
        dbConnection.Open();
        var eventLogDb = new Update.EventLogDb(dbConnection, true);
        return eventLogDb.IsAnyServiceUpdates();
      }
    }

    /// <summary>
    /// Connect to the service.  
    /// Call client-side wrappers for exceptions to avoid crashing the background process.
    /// </summary>
    private void ConnectToService()
    {
      if (IsConnected)
      {
        //already connected
        return;
      }

      if (DeviceService != null)
      {
        //Remove event handlers from old stale channel before creating a new one
        ((ICommunicationObject)DeviceService).Closed -= OnChannelClosed;
        ((ICommunicationObject)DeviceService).Faulted -= OnChannelClosed;
      }

      // A new channel is created on every attempt and gets the Closed/Faulted handler, so a later
      // drop flips IsConnected to false.
      DeviceService = mChannelFactory.CreateChannel();
      ((ICommunicationObject)DeviceService).Closed += OnChannelClosed;
      ((ICommunicationObject)DeviceService).Faulted += OnChannelClosed;
      // Time sync runs before Connect on every attempt. The last argument is true only when the
      // previous attempt returned Success.
      TimeSyncer.TimeSyncWithService(mInfo.DeviceParameters.ServiceParameters, mServiceName, mLastConnectionAttemptResultCode == ConditionCodes.Success);

      // Any exception here leaves IsConnected false and propagates to TryServiceOp in
      // ConnectToServiceWrapConditions. The stream factory below depends on the streaming port
      // this call returns.
      WcfBasicConnectionInfo connectionInfo = FaultExceptionToToolControlWrapper(() => DeviceService.Connect(mSerialNumber, "9.2.4.0"));
      mStreamChannelFactory = ServiceConnector.MakeStreamChannelFactory(mServiceName, connectionInfo.StreamingPort, mServicePort, mUseHttps);

      if (connectionInfo.SoftwareVersion != "9.2.4.0")
      {
        if (!connectionInfo.SoftwareVersion.Equals(mSoftwareUpdatePending))
        {
          HandleSoftwareMismatch(connectionInfo.SoftwareVersion);
        }
      }
      else
      {
        if (!string.IsNullOrEmpty(mSoftwareUpdatePending))
        {
          mSoftwareUpdatePending = null;
          mInfo.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Publish((string)null);
        }

        // IsConnected is set last, after the pending-update state is cleared. The setter's
        // auto-mode side effects then stop the retry timer and record the connected status.
        mPostConnectionDownloadPending = true;
        IsConnected = true;
        Common.Log.Write("Connected to Service");
      }
    }

    private void ConnectToServiceWrapConditions()
    {
      // The previous result code is passed in and replaced by the new one, which also decides the
      // time-sync argument on the next attempt.
      mLastConnectionAttemptResultCode = TryServiceOp(ConnectToService, mLastConnectionAttemptResultCode);

      if(mLastConnectionAttemptResultCode == ConditionCodes.DeactivatedDevice)
      {
        // Deactivation sets mCancel and requests a shutdown. The background loop then exits
        // instead of scheduling retries.
        Common.Log.Write(Common.Log.Type.Important, "Service connection attempt notified device of deactivation. Requesting shutdown.");
        mCancel = true;
        mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.Deactivated, "ConnectToServiceWrapConditions"));
        //Dont bother to retry connection attempts, going idle
      }
      else if (!mInitialConnectionAttemptMade && mLastConnectionAttemptResultCode != ConditionCodes.Success)
      {
        //Publish a generic communication error->  Case 2250 - Devices are displaying mixed information when using old software (as opposed to service version mismatch)
        //publish when connection attempts fail, but dont re-publish if the most recent connection attempt failed for a different reason.
        //This results in only a single new condition per device->service disconnect that precondition is expected to clear when the connection is fully reestablished
        mInitialConnectionAttemptMade = true;
        // Assigning false again still runs the setter. In auto-connect mode that records the
        // disconnected status and re-arms the retry timer.
        IsConnected = false;
      }
    }


    /// <summary>
    /// Downloads the station or device update file, chosen by GUI type, through a stream channel.
    /// It then sets mCancel, so the background loop exits after this pass without marking the
    /// device connected, and publishes the pending version.
    /// </summary>
    private void HandleSoftwareMismatch(string newSoftwareVersion)
    {
      new UpdateFileGetter(mInfo.GuiType == GuiTypes.CorrectionStation ? FileTypes.StationExe : FileTypes.UpdateDevice, StreamService).Execute();
      mCancel = true;
      mSoftwareUpdatePending = newSoftwareVersion;
      mInfo.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Publish(newSoftwareVersion);
    }

    /// <summary>
    /// Adapter for the bool-payload event. The value is ignored and the call goes to the common
    /// handler.
    /// </summary>
    private void OnEventOrFileRequestUpdate(bool faulted)
    {
      OnEventOrFileRequestUpdate((object[])null);
    }

    /// <summary>
    /// Pulses only while connected. When disconnected, the retry timer drives the loop instead.
    /// </summary>
    private void OnEventOrFileRequestUpdate(object[] obj)
    {
      if (IsConnected)
      {
        lock (mLockObject)
        {
          Monitor.Pulse(mLockObject);
        }
      }
    }

    /// <summary>
    /// Uses one database connection for the whole flush. Each round first drains pending updates
    /// and event logs, then handles one file transfer. Example: with three queued transfers the
    /// loop runs four rounds, and the fourth finds none and returns false. After a file-transfer
    /// error the next round finds the back-off active and stops.
    /// </summary>
    private void FlushDataToService()
    {
      using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
      {
        dbConnection.Open();

        bool moreFileTransfers = true;
        while (moreFileTransfers && !mCancel)
        {
          FlushUpdatesAndEventLogsWrapConditions(dbConnection);
          moreFileTransfers = FlushFileTransferWrapConditions(dbConnection);
        }
      }
    }

    /// <summary>
    /// Handles top-priority pending updates one at a time until none remain or mCancel is set.
    /// Example: flags false, true, false give true. Exceptions propagate to
    /// FlushUpdatesAndEventLogsWrapConditions.
    /// </summary>
    private void FlushPendingUpdates(DbConnection dbConnection, out bool eventLogRefreshRequired)
    {
      eventLogRefreshRequired = false;
      bool eventLogRefreshTool;
      while (!mCancel && FlushTopPriorityPendingUpdate(dbConnection, out eventLogRefreshTool))
      {
        eventLogRefreshRequired |= eventLogRefreshTool;
      }
    }

    /// <summary>
    /// Handles the single highest-priority pending update. It returns true whenever one was found
    /// and the switch finished, even in branches that keep the row, and false when the queue is
    /// empty. Every exception is logged with the update's details and rethrown, so the row stays
    /// queued unless the branch already deleted it. idRemapRequired is set only by the tool-update
    /// branch.
    /// </summary>
    private bool FlushTopPriorityPendingUpdate(DbConnection dbConnection, out bool idRemapRequired)
    {
      bool flushSuccess = false;
      idRemapRequired = false;

      Update.PendingUpdateDb pendingUpdateDb = new Update.PendingUpdateDb(dbConnection);
      WcfPendingUpdate priorityPendingUpdate = pendingUpdateDb.GetTopPriority();

      if (priorityPendingUpdate != null)
      {
        try
        {
          switch (priorityPendingUpdate.UpdateType)
          {
            case PendingUpdateTypes.DefaultTool:
              // Default tools at or above 100000 are rejected by the log message as non-local.
              // They are deleted rather than sent.
              if (priorityPendingUpdate.ToolId >= 100000)
              {
                Common.Log.Write(Common.Log.Type.Error, "Invalid pending update, devices cannot modify non-local default tools.  Deleting: " + priorityPendingUpdate.LogInfo());
                pendingUpdateDb.Delete(priorityPendingUpdate);
              }
              else
              {
                var defaultToolDb = new Update.DefaultToolDb(dbConnection, false);
                WcfDefaultTool priorityDefaultTool = defaultToolDb.GetById(priorityPendingUpdate.UpdateId);
                // With no local default tool left to send, the row is deleted.
                if (priorityDefaultTool == null)
                {
                  Common.Log.Write(Common.Log.Type.Important, "Deleting pending update, no matching default tool found.  (probably batch sync'd): " + priorityPendingUpdate.LogInfo());
                  pendingUpdateDb.Delete(priorityPendingUpdate);
                }
                else if (priorityDefaultTool.MasterIdDefault < 100000)
                {
                  //Service hasn't synced master tool yet, can't sync default until it does.
                  new DevicePartNumberSyncer().SyncWithService(DeviceService, mInfo.DbConnectionString, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache).ForEach(id => mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Publish(new List<int> { id }));
                  //Will try again later, don't delete pending update yet
                }
                else
                {

                  //Ensure existing service values exist before updating
                  List<WcfDefaultTool> existingServiceValues = defaultToolDb.GetListOfAllByPartNumberIssueBehavior(priorityDefaultTool.PartNumber, priorityDefaultTool.IssueBehavior);
                  // Compares this default tool against others with the same part number and issue
                  // behavior. Example: ids 12 and 100345 give max 100345, so the service entry
                  // 100345 is used for the remap. If 12 is the only id, max is 12, and the tool is
                  // added to the service.
                  int maxExistingDefaultId = existingServiceValues.Max(e => e.Id);

                  WcfDefaultTool newOrUpdatedDefaultTool = null;
                  //If local id doesn't exist on service, need to add
                  if (maxExistingDefaultId == priorityDefaultTool.Id)
                  {
                    newOrUpdatedDefaultTool = FaultExceptionToToolControlWrapper(() => DeviceService.AddDefaultTool(priorityDefaultTool));
                  }
                  else
                  {
                    //Max ID doesn't match, take the corresponding service values for remap
                    //This occurs even if the current tool is the max id, if current updates synchronously we don't modify the service.
                    newOrUpdatedDefaultTool = existingServiceValues.First(e => e.Id == maxExistingDefaultId);
                  }

                  //Will always remap, even if it's a no-op
                  //Even in no-op case, need to ensure any local non-max ids update to query the service next time for their max value
                  using (var transactionScope = new System.Transactions.TransactionScope())
                  {
                    // The remap runs in an explicit transaction with the connection enlisted. The
                    // pending row is deleted only after commit, so a failed remap leaves it
                    // queued.
                    dbConnection.EnlistTransaction(System.Transactions.Transaction.Current);
                    new Update.DevicePartNumberSyncDb(dbConnection, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache).RemapDefaultTool(priorityDefaultTool.Id, newOrUpdatedDefaultTool);
                    transactionScope.Complete();
                  }

                  pendingUpdateDb.Delete(priorityPendingUpdate);
                }
              }
              break;

            case PendingUpdateTypes.OrphanedPocketSync:
              {
                // For this update type, UpdateId carries the drawer number and ToolId carries the
                // responsible employee id.
                int drawerNumber = priorityPendingUpdate.UpdateId;
                // Drawer numbers above 14 are logged and fall through to the delete below without
                // being sent.
                if (drawerNumber > 14)
                {
                  Common.Log.Write(Common.Log.Type.Error, "Invalid pending update, drawer number exceeds max value.  Deleting: " + priorityPendingUpdate.LogInfo());
                }
                else
                {
                  int responsibleEmployeeId = priorityPendingUpdate.ToolId;
                  var deviceToolSyncDb = new Update.DeviceToolSyncDb(dbConnection, responsibleEmployeeId, mInfo.UserDefinedFieldCache);
                  WcfDeviceDrawerSyncInfo devicePocketSyncInfo = deviceToolSyncDb.GetDrawerSyncInfoForService(drawerNumber, mInfo.DeviceLocation.Id);

                  // If the service call or the remap throws, the exception leaves the switch
                  // before the delete below, so the drawer sync stays queued.
                  FaultExceptionToToolControlWrapper(() =>
                  {
                    Common.Log.Write($"About to sync drawer {drawerNumber} to service, employeeId {responsibleEmployeeId}");
                    Common.Log.Write($"Syncing {devicePocketSyncInfo.PocketInfo.Count} pockets with {devicePocketSyncInfo.PalletInfo?.Count ?? 0} pallet relationships to service");
                    var pocketSyncData = DeviceService.SyncDeviceDrawer(devicePocketSyncInfo, responsibleEmployeeId);
                    Common.Log.Write($"Service returned drawer sync data, processing...");
                    using (var transactionScope = new System.Transactions.TransactionScope())
                    {
                      dbConnection.EnlistTransaction(System.Transactions.Transaction.Current);
                      new Update.DeviceToolSyncDb(dbConnection, responsibleEmployeeId, mInfo.UserDefinedFieldCache).RemapDevicePockets(pocketSyncData);
                      transactionScope.Complete();
                    }

                    mInfo.EventManager.GetEvent<Events.InvalidateCachedPocketsForDrawerDataEvent>().Publish(drawerNumber);
                    Common.Log.Write("Done syncing drawer to service");
                  });
                }

                pendingUpdateDb.Delete(priorityPendingUpdate);
              }
              break;
            case PendingUpdateTypes.DeviceParameter:
              Update.DeviceParametersDb parameterDb = new Update.DeviceParametersDb(dbConnection);
              // Sends the current value of every parameter whose enum value reports IsBackedUp,
              // not just the parameter that changed.
              List<WcfParameter> backedUpParameters = Enum.GetValues(typeof(ParameterNamesDevice)) //Start with enum values
                .Cast<ParameterNamesDevice>().Where(pn => pn.IsBackedUp())                         //Filter to the subset that are backed up
                .Select(pn => parameterDb.Get(pn)).ToList();                                       //Get current db value for each parameter

              FaultExceptionToToolControlWrapper(() =>
              {
                DeviceService.BackupDeviceParameters(backedUpParameters);
              });

              pendingUpdateDb.Delete(priorityPendingUpdate);
              break;
            case PendingUpdateTypes.Pocket:
              // If the pocket no longer exists locally, nothing is sent but the row is still
              // deleted.
              var pocket = new Update.PocketsDb(dbConnection, false).GetById(priorityPendingUpdate.UpdateId);
              if (pocket != null)
              {
                FaultExceptionToToolControlWrapper(() =>
                {
                  DeviceService.UpdatePocket(pocket);
                });
              }
              pendingUpdateDb.Delete(priorityPendingUpdate);
              break;
            case PendingUpdateTypes.PocketSignature:
              // Same rule as pockets: a missing local signature still deletes the row. The service
              // receives a one-element list.
              WcfPocketSignature pocketSignature = new Update.PocketSignaturesDb(dbConnection, mInfo.DeviceLocation.Id).GetByPocketId(priorityPendingUpdate.UpdateId);
              if (pocketSignature != null)
              {
                List<WcfPocketSignature> pocketSignatures = new List<WcfPocketSignature>() { pocketSignature };
                FaultExceptionToToolControlWrapper(() =>
                {
                  DeviceService.UpdatePocketSignatures(pocketSignatures);
                });
              }

              pendingUpdateDb.Delete(priorityPendingUpdate);
              break;
            case PendingUpdateTypes.MasterTool:
            case PendingUpdateTypes.ToolLocation:
            case PendingUpdateTypes.ToolIssue:
            case PendingUpdateTypes.ToolMaintenance:
            case PendingUpdateTypes.ToolQty:
            case PendingUpdateTypes.ToolStatus:
            case PendingUpdateTypes.ToolKit:
              // All of these tool-related types go through one combined request for the tool. That
              // call deletes the related rows itself, so there is no delete here.
              HandleToolPendingUpdate(priorityPendingUpdate.ToolId, pendingUpdateDb, dbConnection, out idRemapRequired);

              break;
            case PendingUpdateTypes.ToolResponsibility:
              {
                // The tool is deactivated locally before the service is told. If the service call
                // then fails, the local change remains and the pending row is kept for another
                // try.
                WcfTool updatedTool = new WcfTool(priorityPendingUpdate.ToolId);
                updatedTool.Deactivated = true;
                WcfToolUpdate toolUpdate = new WcfToolUpdate()
                {
                  ToolID = priorityPendingUpdate.ToolId,
                  Tool = updatedTool
                };
                new ToolUpdater(toolUpdate, mInfo.UserDefinedFieldCache, false, false).ManageUpdate(new ToolControlDatabase.ChangeLogging.LogInfo(dbConnection, -1, DateTime.UtcNow));

                FaultExceptionToToolControlWrapper(() =>
                {
                  DeviceService.ToolResponsibilityUpdateComplete(priorityPendingUpdate.ToolId);
                });
                pendingUpdateDb.Delete(priorityPendingUpdate);
              }
              break;
            case PendingUpdateTypes.ToolResponsibilityChange:
              {
                //Get info from service
                int toolId = priorityPendingUpdate.UpdateId;
                // For this type, UpdateId is the tool used for log info, LocationId is the new
                // home location, and ToolId is the tool fetched from the service.
                int newHomeLocationId = priorityPendingUpdate.LocationId;
                List<WcfToolUpdate> requestedTools = FaultExceptionToToolControlWrapper(() =>
                {
                  WcfToolUpdate toolUpdate = DeviceService.GetToolUpdate(priorityPendingUpdate.ToolId);
                  //Build request
                  //Always include requested tool in request, include kit contents if kit, and return
                  List<WcfToolUpdate> requestList = new List<WcfToolUpdate>();

                  // Kit children are fetched one by one and placed before the parent in the list.
                  // The parent is always added last, even when KitTools is null.
                  requestList.AddRange(toolUpdate.KitTools?.Select(kt => DeviceService.GetToolUpdate(kt.ChildId.Value)) ?? Enumerable.Empty<WcfToolUpdate>());
                  requestList.Add(toolUpdate);
                  return requestList;
                });

                var logInfo = new ToolControlDatabase.ChangeLogging.LogInfo(dbConnection, toolId, DateTime.UtcNow);
                // Event logs are built from the tools as the service returned them, before the
                // loop below overwrites their device and home locations.
                var eventLogs = ToolControlDatabase.UpdateManagers.ToolResponsibilityRequester.LogChanges(logInfo, requestedTools.Select(t => t.Tool).ToList(), new WcfToolResponsibilityUpdate(requestedTools.Select(t => t.ToolID).ToList(), newHomeLocationId));

                requestedTools.ForEach(t => {
                  t.Tool.DeviceLocationID = mInfo.DeviceLocation.Id;
                  t.Tool.HomeLocationID = newHomeLocationId;
                });

                try
                {
                  // The service is updated and told the change is complete before anything is
                  // written locally. The local tool updates, event logs and pending-row delete
                  // then commit together in one transaction.
                  FaultExceptionToToolControlWrapper(() =>
                  {
                    DeviceService.UpdateTools(requestedTools.Select(t => new WcfToolUpdate() { ToolID = t.ToolID, Tool = t.Tool }).ToList());
                    DeviceService.ToolResponsibilityUpdateComplete(priorityPendingUpdate.ToolId);
                  });

                  using (var transactionScope = new System.Transactions.TransactionScope())
                  {
                    dbConnection.EnlistTransaction(System.Transactions.Transaction.Current);
                    requestedTools.ForEach(t =>
                    {
                      var updater = new ToolUpdater(t, mInfo.UserDefinedFieldCache, false, false);
                      updater.ManageUpdate(logInfo);
                    });

                    var eventLogDb = new Update.EventLogDb(logInfo.DbConnection, false);
                    foreach (var eventLog in eventLogs)
                    {
                      eventLogDb.AddEventLog(eventLog);
                    }

                    pendingUpdateDb.Delete(priorityPendingUpdate);
                    transactionScope.Complete();
                  }

                  // GUI events and the event-log notification are fired only after the transaction
                  // has committed.
                  requestedTools.ForEach(t =>
                  {
                    ToolControlGUI.Tools.ToolGuiUpdater.FireEvents(mInfo.EventManager, t);
                  });
                  mInfo.EventManager.GetEvent<EventUpdateEvent>().Publish(eventLogs.ToArray());
                }
                catch(ToolControlValidationException ex)
                {
                  // A blank LocationId error means the service rejected the location. The row is
                  // deleted and the break leaves the switch normally, so the method still returns
                  // true. Any other validation error is rethrown.
                  if(ex.ValidationErrors.Any(e => e.Type == ValidationErrorTypes.FieldCannotBeBlank && e.Field == FieldTypes.LocationId))
                  {
                    //Foreign key exception when trying to drag to invalid location on kit
                    //Service tool location doesn't exist, no point in retrying the operation, silently discard it
                    Common.Log.Write(ex);
                    pendingUpdateDb.Delete(priorityPendingUpdate);
                    break;
                  }
                  else
                  {
                    throw;
                  }
                }
              }
              break;
            case PendingUpdateTypes.ToolBatteryStatus:
              {
                // Sends every battery row in the local table, whichever tool triggered the update.
                var batteryStatus = new Update.BatteryDb(dbConnection).GetListOfAll();

                FaultExceptionToToolControlWrapper(() => DeviceService.ReportBatteryStatus(batteryStatus));

                pendingUpdateDb.Delete(priorityPendingUpdate);
              }
              break;
            case PendingUpdateTypes.Session:
              // UpdateId supplies the session value, and the update's timestamp is formatted by
              // ArchiveImageFileOps.
              FaultExceptionToToolControlWrapper(() => 
                DeviceService.ReportSession(
                  new WcfSession(mInfo.DeviceLocation.Id, priorityPendingUpdate.UpdateId, mInfo.Device.SerialNumber, 
                  ArchiveImageFileOps.GetTimeStampString(priorityPendingUpdate.TimeUpdated))));

              pendingUpdateDb.Delete(priorityPendingUpdate);
              break;
            default:
              // Unknown types are deleted, so they cannot block the queue.
              Common.Log.Write(Common.Log.Type.Error, "Deleting unexpected pending update: " + priorityPendingUpdate.LogInfo());
              pendingUpdateDb.Delete(priorityPendingUpdate);
              break;
          }
        }
        catch (System.ServiceModel.CommunicationObjectFaultedException faultEx)
        {
          // Each catch logs and rethrows. Communication failures reach
          // FlushUpdatesAndEventLogsWrapConditions without back-off, while service and other
          // errors there start the back-off timer.
          Common.Log.Write(Common.Log.Type.Error, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + ": " + faultEx.Message);
          throw;
        }
        catch (System.ServiceModel.CommunicationObjectAbortedException abortEx)
        {
          Common.Log.Write(Common.Log.Type.Error, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + ": " + abortEx.Message);
          throw;
        }
        catch (ToolControlException tcEx)
        {
          Common.Log.Write(Common.Log.Type.Error, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + "\n Service threw " + tcEx.Message);
          throw;
        }
        catch (Exception ex)
        {
          Common.Log.Write(Common.Log.Type.Error, $"Pending update request failed: {priorityPendingUpdate.LogInfo()}\n Unexpected exception: {ex}");
          throw;
        }

        // Reached only when the switch completed without an exception.
        flushSuccess = true;
      }

      return flushSuccess;
    }

    /// <summary>
    /// Combines pending updates for the given tool id into a single tool change update.
    /// Reads the db each time for the most up-to-date values, so that a tool that was updated locally multiple times between sync cycles results in
    /// a single update request
    /// </summary>
    private WcfToolUpdate CombinePendingUpdatesForSingleTool(DbConnection dbConnection, List<WcfPendingUpdate> updates, int toolId)
    {
      // ToolID is always set, and the remaining fields stay null or default unless a matching
      // update type fills them.
      WcfToolUpdate combinedUpdates = new WcfToolUpdate() { ToolID = toolId };

      // Ids below 100000 ignore the update list and send the whole local tool row, whatever the
      // update types were.
      if (toolId < 100000)
      {
        //Must be a tool add or tool change request based on issue logic
        //grab the local values to sync
        combinedUpdates.Tool = new ToolControlDatabase.Update.ToolsDb(dbConnection, false).GetById(toolId);
      }
      else
      {
        foreach (WcfPendingUpdate update in updates)
        {
          switch (update.UpdateType)
          {
            case PendingUpdateTypes.MasterTool:
              combinedUpdates.Tool = new Update.ToolsDb(dbConnection, false).GetById(toolId);
              // If the tool row is gone, a deactivated placeholder is sent instead of null.
              if (combinedUpdates.Tool == null)
              {
                //Missing tool is an expected case -> deletion is queued into toolchanges, but has a pending update for deletion->master.
                //We must send the required deletion update first as it has a lower primary key, so we discard this value but keep the pending update
                combinedUpdates.Tool = new WcfTool(toolId) { Deactivated = true };
              }
              break;
            case PendingUpdateTypes.ToolIssue:
              combinedUpdates.UpdateIssuedTool = true;
              combinedUpdates.IssuedTool = new Update.IssuedToolDb(dbConnection).GetById(toolId);
              break;
            case PendingUpdateTypes.ToolMaintenance:
              combinedUpdates.ToolMaintenances = new Update.ToolMaintenanceDb(dbConnection).GetAllForToolId(toolId).ToArray();
              break;
            case PendingUpdateTypes.ToolLocation:
              // ToolLocation and ToolQty each reread the whole tool row but copy only one field.
              // Duplicate types in the list simply reread the same current values.
              combinedUpdates.PocketIdUpdate = new Update.ToolsDb(dbConnection, false).GetById(toolId).PocketID;
              break;
            case PendingUpdateTypes.ToolQty:
              combinedUpdates.QuantityUpdate = new Update.ToolsDb(dbConnection, false).GetById(toolId).Quantity;
              break;
            case PendingUpdateTypes.ToolStatus:
              combinedUpdates.ToolStatuses = new Update.ToolStatusDb(dbConnection).GetListOfAllForToolId(toolId).ToArray();
              break;
            case PendingUpdateTypes.ToolKit:
              combinedUpdates.KitTools = new Update.ToolsParentChildDb(dbConnection).GetListOfAll().Where(kt => kt.ParentId == toolId).ToArray();
              break;
          }
        }
      }
      return combinedUpdates;
    }

    /// <summary>
    /// Sends one combined update per tool and removes all of that tool's pending rows, apart from
    /// the responsibility types, which have their own switch cases. If the parent or logging tool
    /// is below 100000, that tool is synced first and this tool's rows stay queued for a later
    /// pass. The recursive call also overwrites idRemapRequired.
    /// </summary>
    private void HandleToolPendingUpdate(int toolId, Update.PendingUpdateDb pendingUpdateDb, DbConnection dbConnection, out bool idRemapRequired)
    {
      //Combine the tool pending updates into a single request that reads the db for the latest values
      //Even if a newer update finished since when the request was made, it will be added into this request to save
      //network traffic/responsiveness

      var toolPendingUpdates = pendingUpdateDb.GetAllUpdatesForToolID(toolId).Where(u => u.UpdateType != PendingUpdateTypes.ToolResponsibility &&
                                              u.UpdateType != PendingUpdateTypes.ToolResponsibilityChange).ToList();
      // Set true for ids below 100000. A remap then runs even when the service does not ask for
      // one.
      idRemapRequired = toolId < 100000;

      List<WcfToolUpdate> updates = new List<WcfToolUpdate>()
              {
                CombinePendingUpdatesForSingleTool(dbConnection, toolPendingUpdates, toolId)
              };

      WcfToolUpdate singleUpdate = updates.First();

      // Example: a parent id of 57 makes the parent sync first. Without a parent, the issued-tool
      // check decides. When IssuedTool is null, its != toolId test is true but its < 100000 test
      // is false, so the normal send path runs.
      if (singleUpdate.Tool?.ParentToolID is int parentId && parentId < 100000)
      {
        Common.Log.Write($"Pending tool update for {toolId} has un-synced parent id {parentId}.  Syncing parent instead.");
        HandleToolPendingUpdate(parentId, pendingUpdateDb, dbConnection, out idRemapRequired);
      }
      else if (singleUpdate.IssuedTool?.LoggingToolId != toolId && singleUpdate.IssuedTool?.LoggingToolId < 100000)
      {
        Common.Log.Write($"Pending tool update for {toolId} has un-synced logging tool id {singleUpdate.IssuedTool.LoggingToolId}.  Syncing parent instead.");
        HandleToolPendingUpdate(singleUpdate.IssuedTool.LoggingToolId, pendingUpdateDb, dbConnection, out idRemapRequired);
      }
      else
      {
        try
        {
          // The service call happens before the transaction opens. If it throws, nothing is
          // deleted and the rows retry later.
          bool remapNeeded = DeviceToolSyncer.ToolUpdateToServiceHandleInfoConflict(updates, DeviceService, out List<WcfToolUpdate> updatesForRemap);

          using (var transactionScope = new System.Transactions.TransactionScope())
          {
            // Pending-row deletes and the remap commit together. A partial failure cannot drop
            // updates while leaving the local ids unmapped.
            dbConnection.EnlistTransaction(System.Transactions.Transaction.Current);

            //Deletion of pending updates must always occur inside the same "transaction" that handles the response from the service or else a
            //false positive condition could occur if the network goes out
            foreach (var pendingUpdate in toolPendingUpdates)
            {
              pendingUpdateDb.Delete(pendingUpdate);
            }

            if (idRemapRequired || remapNeeded)
            {
              new Update.DeviceToolSyncDb(dbConnection, -1, mInfo.UserDefinedFieldCache).RemapDeviceTools(updatesForRemap, new List<WcfEventLog>());
              //Deletion->Create and Move->Delete/Create scenarios will request remap where userId is null
            }
            transactionScope.Complete();
          }

          if (idRemapRequired || remapNeeded)
          {
            // Events use the first remap entry's tool id and its local master tool id. They also
            // include the original toolId, since a remap can give the tool a different id.
            var updatedTool = updatesForRemap.First();
            int updatedMasterToolId = new Update.ToolsDb(dbConnection, false).GetById(updatedTool.Tool.ID).MasterToolID;
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Publish(new List<int> { updatedMasterToolId });
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Publish(new List<int>() { updatedTool.Tool.ID, toolId });
          }
        }
        catch (ToolControlValidationException ex)
        {
          // Same rule as responsibility changes: a blank LocationId error discards all of this
          // tool's pending rows, and any other validation error is rethrown.
          if (ex.ValidationErrors.Any(e => e.Type == ValidationErrorTypes.FieldCannotBeBlank && e.Field == FieldTypes.LocationId))
          {
            //Foreign key exception when pending to invalid location on kit
            //Service tool location doesn't exist, no point in retrying the operation, silently discard it
            Common.Log.Write(ex);
            toolPendingUpdates.ForEach(u => pendingUpdateDb.Delete(u));
          }
          else
          {
            throw;
          }
        }
      }
    }

    /// <returns>
    /// True if this method should be called again immediately, false if there are no more file transfer requests or the retry wait is active
    /// </returns>
    private bool FlushFileTransferWrapConditions(DbConnection dbConnection)
    {
      bool flushSuccess;

      // During back-off this returns false, which ends the FlushDataToService loop.
      if (mFileTransferConditionWaitActive)
      {
        flushSuccess = false;
      }
      else
      {
        try
        {
          flushSuccess = FlushFileTransfer(dbConnection);
          // A successful transfer, or finding no request, clears any earlier FileTransfer error
          // for the device status.
          UpdateCommunicationError(ConditionLocations.FileTransfer, new ConditionInfo(ConditionCodes.Success, ConditionLocations.FileTransfer));
        }
        catch (ToolControlException tcEx)
        {
          // Every service error starts the back-off, even a denial. The request is still deleted
          // in that case, because FlushFileTransfer deletes a denied request before rethrowing.
          StartFileTransferConditionWaitTimer();
          ConditionCodes condCode = tcEx.Condition.Condition;
          if (condCode == ConditionCodes.Forbidden || condCode == ConditionCodes.FileTransferDeviceKeyAbsent)
          {
            //These conditions should NOT impact device status, and should cause the transfer to be discarded
            //Service result will be passed to device --> result should be handled with a dialog or notification
          }
          else
          {
            UpdateCommunicationError(ConditionLocations.FileTransfer, tcEx.Condition);
          }
          // Returning true after an error makes FlushDataToService run one more round. That round
          // finds the back-off flag set and stops.
          flushSuccess = true;
        }
        catch (Exception)
        {
          // Exceptions other than ToolControlException start the back-off and report an
          // UndefinedError condition.
          StartFileTransferConditionWaitTimer();
          UpdateCommunicationError(ConditionLocations.FileTransfer, new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.FileTransfer));
          flushSuccess = true;
        }
      }

      return flushSuccess;
    }

    /// <summary>
    /// Handles the single highest-priority transfer for this serial number. It returns true when a
    /// request was processed or discarded and false when none was queued. Local file or argument
    /// errors fall through and delete the request. Communication failures and most service errors
    /// rethrow and keep it.
    /// </summary>
    private bool FlushFileTransfer(DbConnection dbConnection)
    {
      Action<Microsoft.Practices.Composite.Events.IEventAggregator> pubEvent = null;
      var fileTransferDb = new Update.FileTransferRequestDb(dbConnection);
      WcfFileTransferRequest priorityFileTransfer = fileTransferDb.GetTopPriority(mSerialNumber);

      bool transferComplete;
      if (priorityFileTransfer == null)
      {
        transferComplete = false;
      }
      else
      {
        try
        {
          // The returned action publishes completion events. It runs only after the request row is
          // deleted, and stays null if the transfer threw.
          pubEvent = DeviceFileTransferrer.PerformFileTransferRequest(priorityFileTransfer, StreamService, null);

          switch (priorityFileTransfer.Type)
          {
            // Of the file types, only foam-file downloads notify the service of completion, with
            // this device's serial number stamped on the request.
            case FileTypes.FoamFile:
              if (priorityFileTransfer.DownloadFromService)
              {
                //Inform the service that the transfer is complete on this device
                priorityFileTransfer.SerialNumber = mSerialNumber;
                FaultExceptionToToolControlWrapper(() => DeviceService.FileTransferComplete(priorityFileTransfer));
              }
              break;
          }
        }
        catch (ArgumentException argEx)
        {
          // These local errors cannot succeed on retry, so execution falls through to the delete
          // below.
          WriteExceptionDataToLog(argEx, priorityFileTransfer);
        }
        catch (System.IO.FileNotFoundException fnfEx)
        {
          WriteExceptionDataToLog(fnfEx, priorityFileTransfer);
        }
        catch (System.IO.DirectoryNotFoundException dnfEx)
        {
          WriteExceptionDataToLog(dnfEx, priorityFileTransfer);
        }
        catch (NotImplementedException niEx)
        {
          WriteExceptionDataToLog(niEx, priorityFileTransfer);
        }
        catch (NotSupportedException nsEx)
        {
          WriteExceptionDataToLog(nsEx, priorityFileTransfer);
        }
        catch (CommunicationObjectFaultedException faultEx)
        {
          // A faulted or aborted channel keeps the request and is logged without the word
          // deleting. The channel's Faulted event drives the reconnect.
          WriteExceptionDataToLog(faultEx, priorityFileTransfer, false);
          throw;
        }
        catch (CommunicationObjectAbortedException abortEx)
        {
          WriteExceptionDataToLog(abortEx, priorityFileTransfer, false);
          throw;
        }
        catch (ToolControlException tcEx)
        {
          // These codes mean a retry cannot succeed, so execution falls through to the delete. A
          // denial is deleted too but rethrown, for the caller to handle; any other code rethrows
          // and keeps the request.
          if (tcEx.Condition.Condition == ConditionCodes.FileDoesNotExist ||
            tcEx.Condition.Condition == ConditionCodes.FileTransferRequestInvalid ||
            tcEx.Condition.Condition == ConditionCodes.UndefinedError)
          {
            Common.Log.Write(Common.Log.Type.Error, "Service threw " + tcEx.Message + ", deleting transfer request: " + priorityFileTransfer.LogInfo());
          }
          else if (tcEx.Condition.Condition == ConditionCodes.Forbidden || tcEx.Condition.Condition == ConditionCodes.FileTransferDeviceKeyAbsent)
          {
            Common.Log.Write(Common.Log.Type.Error, "Service denied " + tcEx.Message + ", deleting transfer request: " + priorityFileTransfer.LogInfo());
            fileTransferDb.Delete(priorityFileTransfer.ID);
            throw;
          }
          else
          {
            Common.Log.Write(Common.Log.Type.Error, "Service threw " + tcEx.Message + "\n Transfer request will retry later: " + priorityFileTransfer.LogInfo());
            throw;
          }
        }
        catch (Exception ex)
        {
          // Unclassified exceptions keep the request for a retry after the back-off.
          Common.Log.Write(Common.Log.Type.Error, $"Unexpected exception: {ex}\n Transfer request will retry later: {priorityFileTransfer.LogInfo()}");
          throw;
        }

        //Only reached when transfer was successful OR a non-recoverable error occurred
        fileTransferDb.Delete(priorityFileTransfer.ID);

        // Reached after a successful transfer or a discarded request. The completion action, if
        // any, then publishes its events.
        pubEvent?.Invoke(mInfo.EventManager);
        transferComplete = true;
      }

      return transferComplete;
    }

    /// <summary>
    /// When isDeleting is false, the message leaves an empty slot where the word deleting would
    /// appear.
    /// </summary>
    private void WriteExceptionDataToLog(Exception e, WcfFileTransferRequest request, bool isDeleting = true)
    {
      Common.Log.Write(Common.Log.Type.Error, $"{e.Message}, {(isDeleting ? "deleting" : "")} transfer request: {request.LogInfo()}");
    }

    private void StartFileTransferConditionWaitTimer()
    {
      mFileTransferConditionWaitActive = true;

      //Use small variablity to prevent service spinup thundering herd
      double intervalMs = new Random().Next(120, 300);
      // Next(120, 300) gives whole seconds from 120 to 299, converted here to milliseconds.
      // Example: 150 becomes 150000 ms. The log line prints the value in seconds.
      mFileTransferWaitTimer.Interval = intervalMs * 1000;
      mFileTransferWaitTimer.Start();

      Common.Log.Write(Common.Log.Type.Important, $"Starting timer for {intervalMs} seconds until retrying file transfer again");
    }
    /// <summary>
    /// Same randomized back-off as file transfers, for the pending-update and event-log path.
    /// </summary>
    private void StartPendingUpdateEventLogConditionWaitTimer()
    {
      mPendingUpdateEventLogConditionWaitActive = true;

      //Use small variablity to prevent service spinup thundering herd
      double intervalMs = new Random().Next(120, 300);
      mPendingUpdateEventLogWaitTimer.Interval = intervalMs * 1000;
      mPendingUpdateEventLogWaitTimer.Start();

      Common.Log.Write(Common.Log.Type.Important, $"Starting timer for {intervalMs} seconds until retrying updates or event logs again");
    }


    /// <summary>
    /// Skipped entirely during back-off. Each round reads the next event-log batch, then drains
    /// pending updates. If any update asked for a remap, the batch is discarded and reread, because
    /// its rows may have changed. Otherwise a non-empty batch is sent and deleted, and an empty
    /// batch ends the method with a success report.
    /// </summary>
    private void FlushUpdatesAndEventLogsWrapConditions(DbConnection dbConnection)
    {
      if (!mPendingUpdateEventLogConditionWaitActive)
      {
        try
        {
          var eventLogDb = new Update.EventLogDb(dbConnection, true);

          List<WcfEventLog> eventBatch;
          while (true)
          {
            // The batch is read before pending updates run, which is why the remap flag can
            // invalidate it.
            eventBatch = eventLogDb.GetNextBatch();
            bool pendingUpdateChangedEventLog;
            FlushPendingUpdates(dbConnection, out pendingUpdateChangedEventLog);

            if (!pendingUpdateChangedEventLog)
            {
              //intentionally invalidating the row we just returned, because
              //a pending update processed in the above line may have modified it
              if (eventBatch.Count > 0)
              {
                FlushEventLogBatch(eventBatch, eventLogDb);
              }
              else
              {
                //If loop completed without ever catching a exception or modifying event logs, all event logs transmitted
                UpdateCommunicationError(ConditionLocations.EventLogAndUpdateData, new ConditionInfo(ConditionCodes.Success, ConditionLocations.EventLogAndUpdateData));
                return;
              }
            }

            // Each completed round clears any earlier EventLogAndUpdateData error, even while more
            // batches remain.
            UpdateCommunicationError(ConditionLocations.EventLogAndUpdateData, new ConditionInfo(ConditionCodes.Success, ConditionLocations.EventLogAndUpdateData));
          }
        }
        catch (CommunicationObjectFaultedException)
        {
          //Intentionally catch
          //We can't process updates or modify the event log, so return from the iteration.  
          //Connection handler will detect communication is faulted and try to reconnect
        }
        catch (CommunicationObjectAbortedException)
        {
          //Intentionally catch
          //We can't process updates or modify the event log, so return from the iteration.  
          //Connection handler will detect communication is faulted and try to reconnect
        }
        catch (ToolControlException ex)
        {
          // Service and unexpected errors start the back-off and set the error condition. Faulted
          // or aborted channels do neither, and the loop waits for OnChannelClosed to mark the
          // connection down.
          StartPendingUpdateEventLogConditionWaitTimer();
          UpdateCommunicationError(ConditionLocations.EventLogAndUpdateData, ex.Condition);
        }
        catch (Exception ex)
        {
          StartPendingUpdateEventLogConditionWaitTimer();
          ConditionInfo cInfo = new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.EventLogAndUpdateData, ex.Message);
          UpdateCommunicationError(ConditionLocations.EventLogAndUpdateData, cInfo);
        }
      }
    }

    /// <summary>
    /// Sends the batch and then deletes rows up to its highest id. Example: ids 40, 41 and 45
    /// delete everything up to 45. If the send throws, nothing is deleted and the batch is resent
    /// later. Every exception is logged and rethrown.
    /// </summary>
    private void FlushEventLogBatch(List<WcfEventLog> eventBatch, Update.EventLogDb eventDb)
    {
      try 
      {
        FaultExceptionToToolControlWrapper(() => DeviceService.ReportEventLog(eventBatch));
        eventDb.DeleteIdAndBelow(eventBatch.Max(eb => eb.ID));
      }
      catch(CommunicationObjectFaultedException faultEx)
      {
        Common.Log.Write(Common.Log.Type.Error, faultEx.Message);
        throw;
      }
      catch(CommunicationObjectAbortedException abortEx)
      {
        Common.Log.Write(Common.Log.Type.Error, abortEx.Message);
        throw;
      }
      catch (ToolControlException tcEx)
      {
        Common.Log.Write(Common.Log.Type.Error, "Service threw " + tcEx.Message);
        throw;
      }
      catch (Exception exc)
      {
        Common.Log.Write(exc);
        throw;
      }
    }

    /// <summary>
    /// Resyncs the clock after a date change, but only while connected. It passes true, the same
    /// value used after a successful connect.
    /// </summary>
    private void OnDateChangedEvent(object a)
    {
      if (mIsConnected)
      {
        TimeSyncer.TimeSyncWithService(mInfo.DeviceParameters.ServiceParameters, mServiceName, true);
      }
    }
    /// <summary>
    /// Shared by Closed and Faulted. The IsConnected guard makes a channel that both faults and
    /// closes change state only once.
    /// </summary>
    private void OnChannelClosed(object sender, EventArgs e)
    {
      if (IsConnected)
      {
        Common.Log.Write("Channel closed or faulted");
        IsConnected = false;
      }
    }

    /// <summary>
    /// Guards mCommunicationErrors and mCommunicationErrorIsActive. The loop thread and the
    /// ServiceCallbacks error callback can report here concurrently.
    /// </summary>
    private object mCommErrorLockObject = new object();
    private Dictionary<ConditionLocations, ConditionInfo> mCommunicationErrors = new Dictionary<ConditionLocations, ConditionInfo>();
    /// <summary>
    /// null means no status has been sent yet. The first all-clear report therefore still sends a
    /// clearing update.
    /// </summary>
    bool? mCommunicationErrorIsActive = null;
    /// <summary>
    /// Keeps at most one error per location, and a Success report removes that location's entry.
    /// The device status is set only on a transition. Example: a FileTransfer error followed by an
    /// EventLogAndUpdateData success leaves one entry, so the status stays on.
    /// </summary>
    private void UpdateCommunicationError(ConditionLocations cLocation, ConditionInfo cInfo)
    {
      lock (mCommErrorLockObject)
      {
        if (mCommunicationErrors.ContainsKey(cLocation))
        {
          if (cInfo.Condition == ConditionCodes.Success)
          {
            mCommunicationErrors.Remove(cLocation);
          }
          else
          {
            mCommunicationErrors[cLocation] = cInfo;
          }
        }
        else
        {
          //If unknown condition passed an no GenericSuccess, log this error
          //Otherwise if GenericSuccess passed, ignore because there are no errors to resolve
          if (cInfo.Condition != ConditionCodes.Success)
          {
            mCommunicationErrors.Add(cLocation, cInfo);
          }
        }

        //If there are any comm errors, turn the condition on, regardless that the most recent reporter may have been a success
        if (mCommunicationErrors.Count > 0)
        {
          // Not resent while already active, so repeated errors for the same or other locations
          // produce one status update.
          if (mCommunicationErrorIsActive != true)
          {
            ToolControlGUI.Tools.ToolStatus.DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.CommunicationError, (IDisplayManagerInfo)mInfo, mInfo.Device.ToolId.Value, false);
            mCommunicationErrorIsActive = true;
          }
        }
        //With no comm errors, clear the condition if the most recent reporter was a success and no other comm errors exist
        else
        {
          // Clears the status when it was on or never set. Once false, further success reports
          // send nothing.
          if (mCommunicationErrorIsActive ?? true) //If status hasn't yet been set, fire the clearing event
          {
            ToolControlGUI.Tools.ToolStatus.DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.CommunicationError, (IDisplayManagerInfo)mInfo, mInfo.Device.ToolId.Value, false);
            mCommunicationErrorIsActive = false;
          }
        }
      }
    }
  }
}
