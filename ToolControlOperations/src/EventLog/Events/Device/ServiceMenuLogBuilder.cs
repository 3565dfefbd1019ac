/*
 * Builds service-menu access, failed-password and lockout toggle records directly, without an
 * EventLogInfo. Each record sets only the action, event time, source location and employee, and a
 * null eventTime becomes DateTime.UtcNow at the moment of the call.
 */
namespace ToolControlOperations.EventLog.Events.Device
{
    using System;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    public static class ServiceMenuLogBuilder
    {
		public static WcfEventLog Accessed(DateTime? eventTime, int locationSourceId, int? employeeId)
		{
			return new WcfEventLog
			{
				Action = LogActions.ServiceMenuAccessed,
				EventTime = eventTime ?? DateTime.UtcNow,
				LocationSourceID = locationSourceId,
				EmployeeId = employeeId,
			};
		}

        public static WcfEventLog FailedPassword(DateTime? eventTime, int locationSourceId, int? employeeId)
		{
			return new WcfEventLog
			{
				Action = LogActions.ServiceMenuAccessFailedPassword,
				EventTime = eventTime ?? DateTime.UtcNow,
				LocationSourceID = locationSourceId,
				EmployeeId = employeeId,
			};
		}

		public static WcfEventLog LockoutEnabled(DateTime? eventTime, int locationSourceId, int? employeeId)
		{
			return new WcfEventLog
			{
				Action = LogActions.ServiceMenuURAUnlockEnabled,
				EventTime = eventTime ?? DateTime.UtcNow,
				LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
            };
		}

		/// <summary>
		/// Unlike the other three methods, this one takes a non-nullable employeeId, which is
		/// widened on assignment to the nullable EmployeeId field.
		/// </summary>
		public static WcfEventLog LockoutDisabled(DateTime? eventTime, int locationSourceId, int employeeId)
		{
			return new WcfEventLog
			{
				Action = LogActions.ServiceMenuURAUnlockDisabled,
				EventTime = eventTime ?? DateTime.UtcNow,
				LocationSourceID = locationSourceId,
				EmployeeId = employeeId,
			};
		}
	}
}
