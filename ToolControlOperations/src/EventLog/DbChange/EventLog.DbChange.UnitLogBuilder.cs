/*
 * Builds event log records for a unit being added or deleted, each tagged with the units data type
 * and the unit id.
 */
namespace ToolControlOperations.EventLog.DbChange
{
	using ToolControlSystem.Wcf;

	public static class UnitLogBuilder
	{

		public static WcfEventLog Added(System.DateTime? eventTime, int employeeId, int unitId, string language, string unitName)
		{
			// A null event time becomes DateTime.UtcNow at build time, and the data text comes
			// from the language and unit name, so the record keeps the name as passed at that
			// moment.
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.UnitAdded,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Units,
				DataIDIs = unitId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				Data = EventLog.FormatDataFieldForNameWithLabel(language, unitName),
			};
		}

		/// <summary>
		/// Differs from Added only in the action value.
		/// </summary>
		public static WcfEventLog Deleted(System.DateTime? eventTime, int employeeId, int unitId, string language, string unitName)
		{
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.UnitDeleted,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Units,
				DataIDIs = unitId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				Data = EventLog.FormatDataFieldForNameWithLabel(language, unitName),
			};
		}

	}
}
