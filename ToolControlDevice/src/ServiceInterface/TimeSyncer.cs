/*
 * Sets the device clock from the service machine's clock when the service parameters enable device
 * time sync. The remote time is read with SystemTimeHelper's WMI query and applied as UTC through
 * its kernel call. Every exception is caught and never leaves the method. With fullLogs false, the
 * attempt, read-failure and exception messages are suppressed, but the time comparison and
 * set-failure lines are still logged.
 */
using System;
using Common;
using ToolControlOperations;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public static class TimeSyncer
    {
        public static void TimeSyncWithService(WcfServiceParameters serviceParameters, string serviceName, bool fullLogs = true)
        {
            // Any value other than true skips the sync entirely.
            if (serviceParameters.DeviceTimeSync == true)
            {
                //the device updates its date/time to that set on the service
                try
                {
                    if (fullLogs)
                    {
                        Log.Write("Attempting to sync time with service");
                    }
                    DateTime? serviceTime = SystemTimeHelper.GetRemoteMachineDateTime_Wmi(serviceName, fullLogs);
                    // No value means the remote read failed without throwing; the local clock is
                    // left unchanged.
                    if (serviceTime.HasValue)
                    {
                        Log.Write($"Service Time - {serviceTime:M/d/yyyy H:mm:ss}; Device Time - {DateTime.UtcNow:M/d/yyyy H:mm:ss}");
                        // A false return is only logged, so callers cannot tell a failed set from
                        // a successful one.
                        if (!SystemTimeHelper.SetSystemTimeUtc_Kernel(serviceTime.Value))
                        {
                            Log.Write("Failed to set system time");
                        }
                    }
                    else
                    {
                        if (fullLogs)
                        {
                            Log.Write("Failed to get system time from service " + serviceName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (fullLogs)
                    {
                        Log.Write(Log.Type.Error, $"TimeSync: {ex}");
                    }
                }
            }
        }
    }
}
