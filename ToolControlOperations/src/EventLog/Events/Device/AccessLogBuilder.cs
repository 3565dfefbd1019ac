/*
 * Static factories that turn a device's EventLogInfo into WcfEventLog records for unlock, lock,
 * door, drawer, session, attendant, security image and bypass events. Most methods pass an action,
 * the optional event time, optional data text and an optional employee override to the
 * CreateEventLogDevice or CreateEventLogDeviceLoggedOut extension and return the result unchanged.
 * The others then write extra fields onto the returned record, such as Drawer, EmployeeId,
 * AffectedEmployeeId or a DataType and DataIDIs pair. The class holds no state, so the methods can
 * be called in any order.
 */
namespace ToolControlOperations.EventLog.Events.Device
{
    using System;

    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Methods for logging Access events
    /// </summary>
    public static class AccessLogBuilder
    {
        /// <summary>
        /// A caller-supplied employeeIdOverride is forwarded as the last argument of
        /// CreateEventLogDevice. UnlockedCompleted, DoorStarted and DoorCompleted take the same
        /// optional override.
        /// </summary>
        public static WcfEventLog UnlockedStarted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeIdOverride = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.UnlockedStarted, eventTime, null, employeeIdOverride);
        }

        public static WcfEventLog UnlockedCompleted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeIdOverride = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.UnlockedCompleted, eventTime, null, employeeIdOverride);
        }

        /// <summary>
        /// Built with the logged-out variant, with the badge text as Data. EmployeeId is then
        /// assigned after creation, so the caller's employeeId ends up on the record even when it
        /// is null. The scan source is stored as its enum number under the UserScanSources data
        /// type, which tells readers how to interpret DataIDIs.
        /// </summary>
        public static WcfEventLog UnlockedFailedUnauthorizedUser(EventLogInfo deviceInfo, int? employeeId, UserScanSourceDisplay scanSource, string badge, DateTime? eventTime = null)
        {
			var logEvent = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.UnlockedFailedUnauthorizedUser, eventTime, 
				data: badge);
			logEvent.EmployeeId = employeeId;
            logEvent.DataType = EventLogDataTypes.UserScanSources;
            logEvent.DataIDIs = (int)scanSource;
            return logEvent;
        }

        /// <summary>
        /// The spontaneous, lock-failure and auto-logout methods pass null for both data and the
        /// employee override, so no caller-supplied employee reaches the record.
        /// </summary>
        public static WcfEventLog UnlockedStartedSpontaneous(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.UnlockedStartedSpontaneous, eventTime, null, null);
        }

        public static WcfEventLog UnlockedCompletedSpontaneous(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.UnlockedCompletedSpontaneous, eventTime, null, null);
        }

        public static WcfEventLog LockFailedLock(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.LockFailedLock, eventTime, null, null);
        }

        public static WcfEventLog LockFailedUnlock(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.LockFailedUnlock, eventTime, null, null);
        }

        public static WcfEventLog UnlockedCompletedAutoLogout(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.UnlockedCompletedAutoLogout, eventTime, null, null);
        }

        public static WcfEventLog DoorStarted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeIdOverride = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DoorStarted, eventTime, null, employeeIdOverride);
        }

        public static WcfEventLog DoorCompleted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeIdOverride = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DoorCompleted, eventTime, null, employeeIdOverride);
        }

        /// <summary>
        /// Each drawer method copies the drawer number onto the record after creation; no range
        /// check is made here.
        /// </summary>
        public static WcfEventLog DrawerOpen(int drawer, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.DrawerOpened, eventTime);
            logEvent.Drawer = drawer;
            return logEvent;
        }

        public static WcfEventLog DrawerClose(int drawer, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.DrawerClosed, eventTime);
            logEvent.Drawer = drawer;
            return logEvent;
        }

        public static WcfEventLog DrawerFailedBadScan(int drawer, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.DrawerFailedBadScan, eventTime);
            logEvent.Drawer = drawer;
            return logEvent;
        }

        /// <summary>
        /// Unlike the other drawer methods, eventTime comes first and has no default, so callers
        /// must pass it, though null is still accepted.
        /// </summary>
        public static WcfEventLog DrawerFailedIncompleteScan(DateTime? eventTime, int drawer, EventLogInfo deviceInfo)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.DrawerFailedIncompleteScan, eventTime);
            logEvent.Drawer = drawer;
            return logEvent;
        }

		/// <summary>
		/// The employee whose session ended goes into AffectedEmployeeId; EmployeeId is left as
		/// CreateEventLogDevice set it.
		/// </summary>
		public static WcfEventLog SessionCompleted(EventLogInfo deviceInfo, int employeeId, DateTime? eventTime = null)
		{
			var logEvent = deviceInfo.CreateEventLogDevice(LogActions.SessionCompleted, eventTime);
		    logEvent.AffectedEmployeeId = employeeId;
            return logEvent;
        }
        /// <summary>
        /// Optional data is passed as the third argument. As in SessionCompleted, the employee goes
        /// into AffectedEmployeeId.
        /// </summary>
        public static WcfEventLog SessionStarted(EventLogInfo deviceInfo, int employeeId, string data = null, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.SessionStarted, eventTime, data);
            logEvent.AffectedEmployeeId = employeeId;
            return logEvent;
        }

        /// <summary>
        /// Copies the device's current employee into EmployeeId. CurrentEmployeeId must hold a
        /// value, because reading .Value on an empty Nullable throws InvalidOperationException.
        /// </summary>
        public static WcfEventLog ToolCribAttendantLogin(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.ToolCribAttendantLogin, eventTime);
            logEvent.EmployeeId = deviceInfo.CurrentEmployeeId.Value;
            return logEvent;
        }

        /// <summary>
        /// Has the same precondition as the login method: with no current employee, .Value throws
        /// before any record is returned.
        /// </summary>
        public static WcfEventLog ToolCribAttendantLogout(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.ToolCribAttendantLogout, eventTime);
			logEvent.EmployeeId = deviceInfo.CurrentEmployeeId.Value;
			return logEvent;
        }

		/// <summary>
		/// Built with the logged-out variant, then EmployeeId is set to the required employeeId,
		/// replacing whatever the helper put there.
		/// </summary>
		public static WcfEventLog AccessDeniedIssuedToolLockOut(EventLogInfo deviceInfo, int employeeId, DateTime? eventTime = null, string data = null)
		{
			var logEvent = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.AccessDeniedIssuedToolLockOut, eventTime, data: data);
			logEvent.EmployeeId = employeeId;
			return logEvent;
		}

        /// <summary>
        /// The title goes into the data text and the trigger is stored as a number typed by
        /// ImageTriggerEvent.
        /// </summary>
        public static WcfEventLog SecurityImageTaken(EventLogInfo deviceInfo, DateTime? eventTime, PortalImageTriggerEvents triggerEvent, string title)
        {
            var logEvent = deviceInfo.CreateEventLogDevice(LogActions.SecurityImageTaken, eventTime, title);
            logEvent.DataType = EventLogDataTypes.ImageTriggerEvent;
            logEvent.DataIDIs = (int)triggerEvent;
            return logEvent;
        }

        /// <summary>
        /// The bypassing employee is passed by name as employeeIdOverride, and data is left at the
        /// helper's default.
        /// </summary>
        public static WcfEventLog UnlockWithAttendantBypass(EventLogInfo deviceInfo, DateTime? eventTime, int employeeId)
        {
            return deviceInfo.CreateEventLogDevice(
                LogActions.AccessAttendantUnlockWithBypass,
                eventTime,
                employeeIdOverride: employeeId);
        }
    }
}
