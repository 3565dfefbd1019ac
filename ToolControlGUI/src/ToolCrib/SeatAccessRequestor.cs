/*
 * Static helpers that send seat attendant and seat session requests to the service through
 * ServiceOperationWrapper. Attendant login and session start call the wrapper directly. Attendant
 * logout and session complete go through SendToService, which also runs the call inside a handler
 * from the error handler factory for its condition location. Apart from the employee id and
 * signature string, the arguments come from the caller's event info.
 */
using System;

using ToolControlGUI.ServiceInterface;
using ToolControlSystem.Interfaces;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.ToolCrib
{
    public static class SeatAccessRequestor
    {
        /// <summary>
        /// Gets a delegate from the error handler factory that wraps the service call, and invokes
        /// it at once.
        /// </summary>
        private static void SendToService(IDisplayManagerInfo info, ConditionLocations conditionLocation, Action action)
        {
            info.ErrorHandlerFactory.Get(
                () => ServiceOperationWrapper.TryServiceOp_Exception(info, conditionLocation, action, true), conditionLocation)();
        }

        public static void AttendantLoginRequest(IDisplayManagerInfo info)
        {
           ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocations.SeatAccessRequestor_AttendantLoginRequest, () => info.ServiceInterface.SeatAttendantLoginRequest(info.EventInfo.DeviceLocationId), true);
        }

        public static void AttendantComplete(IDisplayManagerInfo info)
        {
            SendToService(info, ConditionLocations.SeatAccessRequestor_AttendantComplete, () => info.ServiceInterface.SeatAttendantLogoutRequest());
        }

        /// <summary>
        /// Sends the employee id together with the work location, its parent id, the generic
        /// location and the work order from the event info.
        /// </summary>
        public static void SeatSessionStart(IDisplayManagerInfo info, int sessionEmployeeId)
        {
                ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocations.SeatAccessRequestor_SeatSessionStart, () =>
                 info.ServiceInterface.SeatSessionStartRequest(sessionEmployeeId, info.EventInfo.WorkLocation, info.EventInfo.WorkLocationParentId, info.EventInfo.LocationGeneric, info.EventInfo.WorkOrder), true);            
        }

        public static void SeatSessionComplete(IDisplayManagerInfo info, string sigString)
        {
            SendToService(info, ConditionLocations.SeatAccessRequestor_SeatSessionComplete, () => info.ServiceInterface.SeatSessionCompleteRequest(sigString));
        }
    }
}
