using Common;
using Microsoft.Practices.Composite.Events;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Security;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.EmployeeAccess;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.IO;
using ToolControlGUI.Shared.FileManagement;

namespace ToolControlGUI.ServiceInterface
{
    /// <summary>
    /// Buffers a downloaded file in memory. Each read of TheStream runs the getter again and
    /// rewinds to the start.
    /// </summary>
    public class ServiceStreamGetter : IFileGetter, IDisposable
    {
        private readonly Stream mTheStream;
        public IFileStreamService StreamInterface { get; }
        public WcfFileTransferRequest FileInfo { get; internal set; }
        public Stream TheStream
        {
            get
            {
                FileGetter.ExecuteGetter(this);
                mTheStream.Seek(0, SeekOrigin.Begin);
                return mTheStream;
            }
        }
        public bool ExtractFromZip { get { return true; } }
        public bool ForceServiceUpdate { get { return true; } }
        public bool LocalSaveOverride { get { return true; } }

        public ServiceStreamGetter(IFileStreamService streamInterface, WcfFileTransferRequest request)
        {
            StreamInterface = streamInterface;
            mTheStream = new MemoryStream();
            FileInfo = request;
        }

        public void Dispose()
        {
            mTheStream.Dispose();
        }

        public Stream GetStream()
        {
            return null;
        }

        public void ProcessStream(Stream theStream)
        {
            theStream.Seek(0, SeekOrigin.Begin);
            // Replaces the buffer contents, so every fetch holds a single copy.
            mTheStream.SetLength(0);
            theStream.CopyTo(mTheStream);
        }

        public void Cleanup()
        {
            //Nothing to do
        }
    }

    public static class ServiceOperationWrapper
    {
        /// <summary>
        /// Returns a condition instead of throwing. A repeat of previousResultCode is not logged
        /// again, but it is still returned.
        /// </summary>
        public static ConditionInfo TryServiceOp(IDisplayManagerInfo info, ConditionLocations location, Action operation, ConditionCodes previousResultCode = ConditionCodes.Success, bool throwIfNoInterface = true)
        {
            try
            {
                TryServiceOp_Exception(info, location, operation, throwIfNoInterface);
            }
            catch (ToolControlException e)
            {
                if (e.Condition.Condition != previousResultCode) //Don't want to end up with a torrent of the same exceptions getting thrown.
                {
                    Common.Log.Write(e.Condition.DevInfo());
                }
                return e.Condition;
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
                return new ConditionInfo(ConditionCodes.UnhandledException, location);
            }
            return new ConditionInfo(ConditionCodes.Success, location);
        }

        /// <summary>
        /// For the device's own service calls, which have no display manager (connecting, joining):
        /// returns the condition code of the operation. A cancel by the user
        /// (OperationCanceledException from the operation itself) gives ProcessCancelled.
        /// </summary>
        public static ConditionCodes TryServiceOp(Action operation, ConditionCodes previousResultCode = ConditionCodes.Success)
        {
            return TryServiceOp(null, ConditionLocations.Unknown, () =>
            {
                try
                {
                    operation.Invoke();
                }
                catch (OperationCanceledException)
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.Unknown));
                }
            }, previousResultCode, false).Condition;
        }

        public static void TryServiceOp_Exception(IDisplayManagerInfo info, ConditionLocations location, Action operation, bool throwIfNoInterface = true)
        {
            // The admin-login prompt is not skipped for actions.
            TryServiceOp_Exception<object>(info, location, () => { operation.Invoke(); return null; }, false, throwIfNoInterface);
        }

        //Really only returns a value if the function returns something. If an error is thrown, an exception will be thrown too
        public static T TryServiceOp_Exception<T>(IDisplayManagerInfo info, ConditionLocations location, Func<T> operation, bool skipAdminLogin = false, bool throwIfNoInterface = true)
        {
            IEventAggregator eManager = info?.EventManager;

            GuiTypes? guiType = info?.GuiType;

            ConditionCodes resultCode = ConditionCodes.Success;
            string details = null;
            // When throwIfNoInterface is false and there is no interface, the operation still
            // runs.
            if (info?.ServiceInterface == null && throwIfNoInterface) //Cannot do anything if a wcf connection has not been established, yet...
            {
                resultCode = ConditionCodes.NoServiceConnection;
                details = GUIStrings.ServiceConnectionRequired;
            }
            else
            {
                try
                {
                    return FaultExceptionToToolControlWrapper(operation); //Exceptions will need to be caught outside of the class, but whatever we use those for can be here
                }
                catch (ToolControlException e) //This includes faults
                {
                    if (!skipAdminLogin && e.Condition.Condition == ConditionCodes.NotLoggedIn) //Might try to go back and log in - this catches infinite logins
                    {
                        // The prompt appears only on GUI types that support it and never for the
                        // locked placeholder employee.
                        if ((guiType?.SupportsAutoAdminLoginPrompt() ?? false) && info.CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id)
                        {
                            Log.Write("Service call requires Admin Login ... Prompting user");
                            string userNameResult = null;
                            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
                            {
                                new LoginOverlayVM(info, result =>
                                {
                                    userNameResult = result;
                                    resetEvent.Set();
                                }, info.CurrentEmployee.UserName).Launch();
                                // Blocks the calling thread until the login overlay reports back,
                                // so this must not run on the UI thread or the overlay could never
                                // complete.
                                resetEvent.WaitOne();
                            }

                            if (string.IsNullOrEmpty(userNameResult))
                            {
                                Log.Write("Admin login failed or was cancelled");
                                throw; //If this is called inside of an exception handler, it retains the exception context
                            }

                            Log.Write($"Admin Login Successful: {userNameResult}");
                            // The retry passes skipAdminLogin true, so a second admin-required
                            // failure is rethrown rather than prompting again.
                            return TryServiceOp_Exception(info, location, operation, true); //Last arg forces the function to not try login every time the function fails
                        }
                    }

                    //If no system restriction, then throw
                    throw;
                }
                catch (OperationCanceledException)
                {
                    resultCode = ConditionCodes.Cc_WcfCancelException;
                }
                catch (TimeoutException)
                {
                    resultCode = ConditionCodes.Cc_ServiceConnectionTimeout;
                }
                catch (InvalidOperationException)
                {
                    resultCode = ConditionCodes.Cc_WcfInvalidOperation;
                }
                catch (UriFormatException)
                {
                    resultCode = ConditionCodes.InvalidUriFormat;
                }
                catch (SecurityNegotiationException)
                {
                    resultCode = ConditionCodes.HttpsCertificateNegotiationError;
                }
                catch (MessageSecurityException)
                {
                    resultCode = ConditionCodes.PossibleCertificateError;
                }
                catch (EndpointNotFoundException e)
                {
                    if (e.InnerException is SocketException socketException)
                    {
                        int errorCode = socketException.ErrorCode;
                        // Winsock codes: 11001 host not found, 10061 connection refused, 11004
                        // valid name with no data record. Any other code is kept in details.
                        if (errorCode == 11001) //DNS name unreachable address - WCF generally prefers IP addresses
                        {
                            resultCode = ConditionCodes.NoSuchHostFound;
                        }
                        else if (errorCode == 10061) //Server connection refused - no service hosted at that address is likely
                        {
                            resultCode = ConditionCodes.ConnectionRefusedByHost;
                        }
                        else if (errorCode == 11004) //Server is up, IP address good, but no one hosting the service upon it
                        {
                            resultCode = ConditionCodes.Cc_EndpointNotFound;
                        }
                        else
                        {
                            details = errorCode.ToString();
                            resultCode = ConditionCodes.UnknownSocketError;
                        }
                    }
                    else
                    {
                        Common.Log.Write(e);
                        resultCode = ConditionCodes.UnknownEndpointNotFoundError;
                    }
                }
                catch (CommunicationObjectFaultedException) //This should only occur if we are bodging deep WCF stuff - probably won't occur ever really
                {
                    resultCode = ConditionCodes.ServiceConnectionFault;
                    eManager?.GetEvent<ServiceConnectionFaultedEvent>().Publish(new object()); //Disconnect the display instance or something
                }
                catch (CommunicationObjectAbortedException) //This should only occur if we are bodging deep WCF stuff - probably won't occur ever really
                {
                    // Aborted is reported with the same code as faulted and also raises the
                    // faulted event.
                    resultCode = ConditionCodes.ServiceConnectionFault;
                    eManager?.GetEvent<ServiceConnectionFaultedEvent>().Publish(new object()); //Disconnect the display instance or something
                }
                catch (ServerTooBusyException)
                {
                    resultCode = ConditionCodes.ServiceTooBusy;
                }
                catch (CommunicationException e)
                {
                    if (e.InnerException is SocketException socketException)
                    {
                        int errorCode = socketException.ErrorCode;
                        Log.Write($"Communication Exception with Inner SocketException, error code {errorCode}");
                        // 10054 is connection reset by the peer.
                        if (errorCode == 10054)
                        {
                            resultCode = ConditionCodes.HostConnectionReset;
                        }
                        else
                        {
                            details = errorCode.ToString();
                            resultCode = ConditionCodes.CommunicationException;
                        }
                    }
                    else
                    {
                        Common.Log.Write(e);
                        resultCode = ConditionCodes.CommunicationException;
                    }

                }
            }
            throw new ToolControlException(new ConditionInfo(resultCode, location, details));
        }

        #region Callback Connection Wrapper
        /// <summary>
        /// Always reports a condition to resultCallback when one is given, then rethrows every
        /// failure as FaultException&lt;CustomFault&gt;, so callers see one fault type.
        /// </summary>
        public static void TryCallbackRequest(ConditionLocations location, Action<ConditionInfo> resultCallback, Action action)
        {
            //Exceptions cannot be sent via a callback because they are eaten by Silverlight, OR the callback times out with no exception and is retried indefinitely
            //In all cases, invoke the callback with the condition info ALWAYS. Don't invoke the callback if it's null because that means the callback wasn't used at all.
            try
            {
                action.Invoke();
                // The success location is fixed, not the location passed in.
                resultCallback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Gui_Request_ResultNotification));
            }
            catch (FaultException<CustomFault> e) //Faults outside of the function require the callback ....
            {
                resultCallback?.Invoke(e.Detail.Condition);
                throw;
            }
            catch (ToolControlValidationException e) //Only the validation problem is different - requires providing a custom detail with validation errors
            {
                resultCallback?.Invoke(e.Condition);
                throw new FaultException<CustomFault>(new CustomFault(e.Condition, e.ValidationErrors.ToArray()));
            }
            catch (ToolControlException e)
            {
                resultCallback?.Invoke(e.Condition);
                throw new FaultException<CustomFault>(new CustomFault(e.Condition, null));
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
                ConditionInfo ci = new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message);
                resultCallback?.Invoke(ci);
                throw new FaultException<CustomFault>(new CustomFault(ci, null));
            }
        }
        #endregion

        #region FaultExceptionToToolControlException
        #region Exception Wrapper Methods
        //The first function is used for invoking actions, second for invoking functions that return results. The second calls the first one after wrapping it in a function that returns null after it's completed.
        public static void FaultExceptionToToolControlWrapper(Action action)
        {
            FaultExceptionToToolControlWrapper<object>(() => { action.Invoke(); return null; });
        }

        //Dispatches CustomFaultException as the equivalent ToolControlException to perform exception catching at the appropriate location 
        public static T FaultExceptionToToolControlWrapper<T>(Func<T> operation)
        {
            try
            {
                return operation.Invoke();
            }
            catch (FaultException<CustomFault> e)
            {
                if (e.Detail.Condition.Condition == ConditionCodes.ValidationFailure && e.Detail.ValidationErrors != null)
                {
                    throw new ToolControlValidationException(e.Detail.Condition.Location, e.Detail.ValidationErrors.ToList());
                }

                throw new ToolControlException(e.Detail.Condition);
            }
        }
        #endregion
        #endregion
    }
}
