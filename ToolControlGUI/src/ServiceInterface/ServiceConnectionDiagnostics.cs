/*
 * Runs two reachability checks against a service host: a TCP connect to a port, and an ICMP ping.
 * Each public test calls an inner method that returns a ConditionCodes value, reports it through
 * monitor.Finish, and returns true only on Success. Exceptions are caught in the public method and
 * reported as a finish with an error code, so callers get a bool rather than an exception.
 */
using Common;
using System;
using ToolControlGUI.Diagnostics;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Net.Sockets;

namespace ToolControlGUI.ServiceInterface
{
    public static class ServiceConnectionDiagnostics
    {
        /// <summary>
        /// Waits at most timeoutMsecs for the connection, 8 seconds by default; a thrown exception
        /// is reported as UnhandledException with its message and gives false.
        /// </summary>
        static public bool TcpPingTest(string url, int port, DiagnosticTestMonitor monitor, int timeoutMsecs = 8000)
        {
            bool result = false;
            try
            {
                ConditionCodes errorCode = TcpPingTestInner(url, port, timeoutMsecs);

                monitor.Finish(errorCode, null, true);
                result = errorCode == ConditionCodes.Success;
            }
            catch (Exception e)
            {
                monitor.Finish(ConditionCodes.UnhandledException, e.Message, true);
            }
            return result;
        }

        static ConditionCodes TcpPingTestInner(string url, int port, int timeoutMsecs)
        {
            ConditionCodes result;
            Socket s = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            IAsyncResult result2 = s.BeginConnect(url, port, null, null);
            // The wait's return value is ignored; the socket's state after the wait decides the
            // code.
            result2.AsyncWaitHandle.WaitOne(timeoutMsecs, true);
            if (s.Connected)
            {
                s.EndConnect(result2);
                result = ConditionCodes.Success;
            }
            else if (s.IsBound)
            {
                // A socket that is bound but not connected counts as refused; otherwise the
                // attempt is treated as timed out.
                result = ConditionCodes.ConnectionRefusedByHost;
            }
            else
            {
                result = ConditionCodes.Cc_ServiceConnectionTimeout;
            }
            s.Close();
            return result;
        }

        static public bool PingTest(string url, DiagnosticTestMonitor monitor)
        {
            bool result = false;
            try
            {
                string message;
                ConditionCodes errorState = PingTestInner(url, out message);

                // The details are set before Finish: the reply address and round-trip time on
                // success, or the status name otherwise.
                monitor.UpdateDetails(message);
                monitor.Finish(errorState, null, true);

                if (errorState == ConditionCodes.Success)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                // Socket errors arrive as the inner exception. Code 11001 maps to NoSuchHostFound;
                // any other code is added to the details and reported as UnknownSocketError.
                if (e.InnerException is SocketException socketException)
                {
                    if (socketException.ErrorCode == 11001) //Unable to reach host, usually with bad dns address
                    {
                        monitor.Finish(ConditionCodes.NoSuchHostFound, null, true);
                    }
                    else
                    {
                        monitor.UpdateDetails(GUIStrings.ErrorCode + socketException.ErrorCode);
                        monitor.Finish(ConditionCodes.UnknownSocketError, null, true);
                    }
                }
                else
                {
                    monitor.Finish(ConditionCodes.UnhandledException, e.Message, true);
                }
            }
            return result;
        }

        static ConditionCodes PingTestInner(string url, out string message)
        {
            ConditionCodes result;
            using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
            {
                // Any status other than Success, such as TimedOut, maps to
                // ConnectionRefusedByHost, with the status name as the message.
                System.Net.NetworkInformation.PingReply reply = p.Send(url);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    message = $"{GUIStrings.PingReplyFrom} {reply.Address} : {reply.RoundtripTime} ms";
                    result = ConditionCodes.Success;
                }
                else
                {
                    message = reply.Status.ToString();
                    result = ConditionCodes.ConnectionRefusedByHost;
                }
            }
            return result;
        }
    }
}
