/*
 * Builds event log records for a user domain being added or deleted, keeping the domain name as
 * the raw data text.
 */
namespace ToolControlOperations.EventLog.DbChange
{
	using System;
	using ToolControlSystem.Wcf;
	using ToolControlSystem.Enums;

	public class UserDomainLogBuilder
	{
		public static WcfEventLog Added(DateTime? eventTime, int employeeId, string domainName)
		{
			// No data type or data id is set here, unlike the unit and verification builders, so
			// those fields keep whatever defaults WcfEventLog gives them.
			return new WcfEventLog()
			{
				Action = LogActions.DomainAdded,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				Data = domainName,
			};

		}

		public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, string domainName)
		{
			return new WcfEventLog()
			{
				Action = LogActions.DomainDeleted,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				Data = domainName,
			};
		}
	}
}
