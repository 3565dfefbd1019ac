/*
 * Wraps a WcfToolStatus with an employee, a clearing flag and a log reason for sending a status
 * change. The reason enum is stored as its int value and is cast back only for logging.
 */
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfToolStatusUpdate : ILoggable
    {
        [DataMember]
        public WcfToolStatus ToolStatus { get; set; }

        [DataMember]
        public int? EmployeeId { get; set; }

        [DataMember]
        public bool Clearing { get; set; }

        [DataMember]
        public int LogReason { get; set; }

        public WcfToolStatusUpdate(WcfToolStatus toolStatus, int? employeeId, StatusLogReasons reason = StatusLogReasons.Normal, bool clearing = false)
        {
            ToolStatus = toolStatus;
            EmployeeId = employeeId;
            Clearing = clearing;
            // Stored as int; reason defaults to StatusLogReasons.Normal.
            LogReason = (int)reason;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            // ToolStatus.LogInfo already ends with "; ", so the next entry follows straight on.
            if (ToolStatus != null)
                sb.Append($"{ToolStatus.LogInfo()}");

            sb.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            sb.Append($"{nameof(Clearing)} = {Clearing}; ");

            // A LogReason of 0 is not logged. Other values print as the enum member name, or as
            // the bare number if no member has that value.
            if (LogReason != 0)
                sb.Append($"{nameof(LogReason)} = {(StatusLogReasons)LogReason}; ");

            return sb.ToString();
        }
    }
}
