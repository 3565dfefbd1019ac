/*
 * Runs the download of a report's rows as an overlay and hands them to the caller's callback. The
 * constructor works out whether the requested location falls within the device's own inventory
 * scope. Execute then fetches the rows on a background thread, either from the local database
 * through ReportFactory or from the service stream. Each of execution, finishing and the callback
 * is guarded by its own lock and flag, so Execute and the callback each run at most once.
 * Cancelling delivers null to the callback and finishes the overlay. An Activate that arrives
 * after finishing schedules a HardCancel instead of starting the download.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlReports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;


namespace ToolControlGUI.Reports
{
    public class ReportDataDownloadVM :AbstractOverlayVM
    {


        /// <summary>
        /// Receives the rows, or null, together with the service-failure flag. It is cleared after
        /// the first call, so any later result is dropped.
        /// </summary>
        private Action<List<string[]>, bool> mCallback;
        private readonly WcfReportRequestData mRequest;
        private readonly AbstractReport mReport;
        /// <summary>
        /// True when the requested location equals the device's inventory location, or when
        /// IsDescendant accepts the pair with Id1 as the device's location and Id2 as the requested
        /// one. It stays false for GUI types without a device database.
        /// </summary>
        private readonly bool mInLocalToolScope;

        public System.Windows.Input.ICommand CancelCommand { get; }

        /// <summary>
        /// The report is only needed when the service path is taken and the request has no
        /// ReportXmlString yet. In that case ReportServiceGetter serializes the report's nodes from
        /// it.
        /// </summary>
        public ReportDataDownloadVM(WcfReportRequestData request, IDisplayManagerInfo info, Action<List<string[]>, bool> callback, AbstractReport report = null) : base(info, 0, null)
        {
            mCallback = callback;
            mRequest = request;
            mReport = report;

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportDownload_Cancel, HandlerType.DisplayOverlay_Background, false)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Canceled(),
            };

            if (info.GuiType.HasDeviceDb())
            {
                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();

                    // Reads the device serial number from the parameters table, looks up that
                    // device by it, and takes the device's InventoryLocationId.
                    int sessionToolInventoryLocationId = new WcfDeviceGetter(conn).GetByPrimaryKey(new DeviceParametersDb(conn).GetDeviceParameters().SerialNumber).InventoryLocationId;
                    if (request.CurrentLocationId == sessionToolInventoryLocationId)
                    {
                        mInLocalToolScope = true;
                        // An exact match already settles the scope, so the location-tree query is
                        // skipped.
                        return;
                    }
                    var locationTreeDb = new LocationTreeDb(conn);

                    mInLocalToolScope = locationTreeDb.IsDescendant(new WcfIdRelation {Id1 = sessionToolInventoryLocationId, Id2 = request.CurrentLocationId});
                }
            }
        }

        private readonly object mLaunchLock = new object();
        private bool mWasLaunched;
        /// <summary>
        /// The flag is set inside the lock and Launch is called outside it, so a second caller
        /// returns without launching. Launch also sets the flag, so a direct Launch blocks later
        /// calls here.
        /// </summary>
        public void LaunchIfNotAlready()
        {
            lock (mLaunchLock)
            {
                if(mWasLaunched)
                    return;
                mWasLaunched = true;
            }

            Launch();
        }

        public override void Launch()
        {
            lock (mLaunchLock)
            {
                mWasLaunched = true;
            }
            base.Launch();
        }

        private readonly object mExecuteStartedLock = new object();
        private bool mExecutedStarted;


        public override void Activate()
        {
            // If the overlay finished before activation, for example after a cancel, the download
            // is not started. A HardCancel with Timeout is scheduled in the background, and
            // base.Activate is skipped.
            lock (mFinishedLock)
            {
                if (mIsFinished)
                {
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync( () => HardCancel(OverlayFinishTypes.Timeout));
                    return;
                }
            }

            // Execute runs before base.Activate. Its own flag ignores repeated activations.
            Execute();
            base.Activate();
        }


        public void Execute()
        {
            lock (mExecuteStartedLock)
            {
                if(mExecutedStarted)
                    return;
                mExecutedStarted = true;
            }
            // The first caller wins the flag. The route is then picked by report type, GUI type
            // and the scope found in the constructor.
            if(RequestSupportsLocalDbAccess(mRequest.ReportType, Info.GuiType, mInLocalToolScope))
                GetReportInBackground(ConditionLocations.ReportLocalDbQueryRequest,
                    () => ReportFactory.GetReportData(mRequest, mReport));
            else
                GetReportInBackground(ConditionLocations.ReportServiceQueryRequest, ReportServiceGetter);
        }

        private readonly object mFinishedLock = new object();
        private bool mIsFinished;
        protected override void OnFinished()
        {
            lock (mFinishedLock)
            {
                // Activate reads this flag to refuse a late start. ReportServiceGetter's catch
                // reads it to decide whether to rethrow.
                mIsFinished = true;
            }
            base.OnFinished();
        }

        /// <summary>
        /// Sorts report types into three groups: always local, never local, or local only on PC or
        /// in local tool scope. For example, Kitting on PC gives true. Kitting on another GUI type
        /// with localToolScopeIsOk false gives false, so the service is used.
        /// </summary>
        public static bool RequestSupportsLocalDbAccess(ReportTypes reportType, GuiTypes guiType, bool localToolScopeIsOk)
        {
            switch (reportType)
            {
                    case ReportTypes.OneToOne:
                    case ReportTypes.AllToolsSimple:
                    case ReportTypes.HomeInventory:
                    case ReportTypes.OnLoan:
                    case ReportTypes.ToolsCheckedOut:
                    case ReportTypes.Kitting:
                        if (guiType == GuiTypes.PC)
                            return true;
                        return localToolScopeIsOk;
                        
                    case ReportTypes.WorkLists:
                    case ReportTypes.ToolInventory:
                    case ReportTypes.ToolInventoryStates:
                    case ReportTypes.MasterToolInventory:
                    case ReportTypes.ToolsIssued:
                    case ReportTypes.ToolIssuedStates:
                    case ReportTypes.ToolStatus:
                    case ReportTypes.ToolStatusStates:
                    case ReportTypes.ToolMaintenance:
                    case ReportTypes.ToolMaintenanceStates:
                    case ReportTypes.DeviceMaintenance:
                    case ReportTypes.ToolQuantityMonitorReOrder:
                    case ReportTypes.ToolQuantityMonitorRestock:
                        return true;
                        
                    case ReportTypes.AccessSummary:
                    case ReportTypes.DeviceAccess:
                    case ReportTypes.EventHistory:
                    case ReportTypes.ToolUsage:
                    case ReportTypes.ToolsInProcess:
                    case ReportTypes.ToolStateInProcess:
                    case ReportTypes.LocationInventory:
                    case ReportTypes.ToolReceiptModel:
                    case ReportTypes.ToolReceiptDetail:
                    case ReportTypes.ToolReceiptCount:
                    case ReportTypes.ToolRegistrationSummary:
                    case ReportTypes.HomelessTools:
                        return false;
            }
            // Any report type not listed in the switch ends here rather than picking a route.
            throw new NotImplementedException(reportType.ToString());
        }
        
        private readonly object mCallbackLock = new object();
        private void InvokeCallback(List<string[]> reportData)
        {
            // The lock and the nulling make delivery happen once, even if cancel and completion
            // race. The failure flag is read at the moment of delivery.
            lock (mCallbackLock)
            {
                mCallback?.Invoke(reportData, mServiceConnectionFailure);
                mCallback = null;
            }

        }

        /// <summary>
        /// Set true when there is no stream interface or the service reports NoServiceConnection.
        /// Reset to false when a stream attempt starts and when the user cancels.
        /// </summary>
        private bool mServiceConnectionFailure;

        /// <summary>
        /// Limits what the formatter may resolve to List&lt;string[]&gt;, string[] and string. Any
        /// other type in the stream throws SerializationException instead of being bound.
        /// </summary>
        private sealed class ReportDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == typeof(List<string[]>) || type == typeof(string[]) || type == typeof(string))
                    return type;
                throw new SerializationException($"Unexpected type in report data: {typeName}");
            }
        }

        private List<string[]> ReportServiceGetter()
        {

            Log.Write($"Starting download report data from service for Id={mRequest.ReportId}");

            List<string[]> result = null;
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new ReportDataBinder() };
            List<string[]> reportData = null;
            // The request itself is changed: the serialized report nodes are written into
            // ReportXmlString before it is sent.
            if (mRequest.ReportXmlString == null)
            {
                if(mReport == null)
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ObjectIsNull, ConditionLocations.ReportServiceQueryRequest, nameof(mReport)));
                mRequest.ReportXmlString = mReport.DataContractSerializeReportNodes();
            }
            
            try
            {
                ServiceOperationWrapper.TryServiceOp_Exception(Info ,ConditionLocations.ReportServiceQueryRequest, () =>
                {
                    // Without a stream interface the failure flag is set and result stays null.
                    // The method then returns null and does not throw.
                    if (Info.StreamInterface != null)
                    {
                        mServiceConnectionFailure = false;

                        using (System.IO.Stream reportDataStream = Info.StreamInterface.PullSectionReportData(mRequest)) // System.IO.Stream
                        {
                            reportData = (List<string[]>) formatter.Deserialize(reportDataStream);
                        }

                        Log.Write($"Completed download of report data from service for Id={mRequest.ReportId}");

                        result = reportData;
                    }
                    else
                    {
                            
                        Log.Write(Log.Type.Error, "No service connection");
                        mServiceConnectionFailure = true;
                    }
                }, true);
            }
            catch (Exception e)
            {
                // Only the NoServiceConnection condition marks a connection failure. Other errors
                // leave the flag as it is.
                if (e is ToolControlException ex  && ex.Condition.Condition == ConditionCodes.NoServiceConnection)
                    mServiceConnectionFailure = true;
                Log.Write($"Request for data for report Id={mRequest.ReportId} failed.");
                // After the overlay has finished, for example after a cancel, the error is only
                // logged and null is returned.
                if(!mIsFinished)
                    throw;
            }

            return result;
        }

        /// <summary>
        /// The failure flag is cleared before the null callback, so the caller sees a plain cancel
        /// and not a connection loss. A download that finishes later finds the callback already
        /// cleared.
        /// </summary>
        private void Canceled()
        {
            Log.Write($"User canceled report. ReportId={mRequest.ReportId}");
            mServiceConnectionFailure = false;
            InvokeCallback(null);
            OnFinished();
        }

        /// <summary>
        /// Whatever the getter does, the callback gets the rows, or null on an exception, and
        /// OnFinished runs in the finally block. The exception is rethrown to the display handler
        /// after the null callback.
        /// </summary>
        private void GetReportInBackground(ConditionLocations location, Func<List<string[]>> reportGetter)
        {
            Log.Write($"{location}: Request for Id={mRequest.ReportId}");

            ThreadHelper.BackgroundTaskWithDisplayHandler(location, Info,
                () =>
                {
                    try
                    {

                        List<string[]> reportData = reportGetter.Invoke();

                        InvokeCallback(reportData);
                    }
                    catch (Exception)
                    {
                        InvokeCallback(null);
                        throw;
                    }
                    finally
                    {
                        OnFinished();
                    }
                });
        }
    }
}
