/*
 * Names the stages of a tool sent out for processing and builds the record for any one stage. Each
 * property maps a stage to an existing LogActions value. LogBuilder takes one of those actions
 * together with the tool ids, people and locations involved.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.EventLog.DbChange {

	public static class ToolsInProcessLogBuilder {

		public static LogActions DroppedOff { get { return LogActions.ToolLocationToBeProcessed; } }
		public static LogActions PickedUp { get { return LogActions.ToolProcessedReceived; } }
		public static LogActions Delivering { get { return LogActions.ToolProcessedToBeDelivered; } }
		public static LogActions WaitingToBeReceived { get { return LogActions.ToolDeliveredToBeReceived; } }
		public static LogActions Received { get { return LogActions.ToolDelivered; } }
		public static LogActions Confirmed { get { return LogActions.ToolLocationConfirmed; } }
		public static LogActions Completed { get { return LogActions.ToolLocationProcessed; } }
		public static LogActions NotConfirmed { get { return LogActions.SCCheckOutCancel; } }

		/// <summary>
		/// The responsible employee is recorded as the actor and the originator as the affected
		/// employee, with the originator's home location in ParentAffEmpID. The tool's home is the
		/// source and the process location is the destination. DataType is PersonalTool only when
		/// personalToolId has a value; otherwise it is the enum's default zero value.
		/// </summary>
		public static WcfEventLog LogBuilder(LogActions action, DateTime? eventTime, Int32 originatorEmployeeId, Int32 originatorHomeLocationId, Int32? toolId, Int32? personalToolId, Int32? toolDeviceId, Int32 toolHomeLocationId, Int32 toolHomeLocationParentId, Int32 respEmployeeId, Int32 processLocationId, Int32 processLocationParentId, String tag) {
			return new WcfEventLog {
				Action = action,
				EventTime = eventTime ?? DateTime.UtcNow,
				EmployeeId = respEmployeeId,
				ToolId = toolId,
				DeviceID = toolDeviceId,
				DataType = personalToolId.HasValue ? EventLogDataTypes.PersonalTool : default(EventLogDataTypes),
				DataIDIs = personalToolId,
				LocationSourceID = toolHomeLocationId,
				ParentSourceID = toolHomeLocationParentId,
				AffectedEmployeeId = originatorEmployeeId,
				ParentAffEmpID = originatorHomeLocationId,
				LocationDestID = processLocationId,
				ParentDestID = processLocationParentId,
				Data = tag
			};
		}
	}

}
