using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the IssuedTools table: a tool held by an employee, keyed by ToolId.
    /// LoggingToolId is the tool that event logs name, which differs from ToolId for kit children.
    /// </summary>
    [Serializable, DataContract]
    public class WcfIssuedTool : ILoggable
    {
        [ExcludeFromUpdateTest, DataMember]
        public int ToolId { get; set; }
        [DataMember]
        public int LoggingToolId { get; set; }
        [DataMember]
        public int EmployeeId { get; set; }
        [IsDbNullable, DataMember]
        public int? LocationId { get; set; }
        [IsDbNullable, DataMember]
        public int? GenericId { get; set; }
        [IsDbNullable, DataMember]
        public string WorkOrder { get; set; }
        [DataMember]
        public DateTime IssuedTime { get; set; }
        [DataMember]
        public bool InTransit { get; set; }
        [DataMember]
        public decimal Quantity { get; set; }
        [DataMember]
        public IssueBehavior IssueBehavior { get; set; }

        /// <summary>
        /// Every member is a value type or a string, so this copy is fully independent.
        /// </summary>
        public WcfIssuedTool Copy()
        {
            return (WcfIssuedTool)MemberwiseClone();
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(ToolId)} = {ToolId}; ");
            sb.Append($"{nameof(LoggingToolId)} = {LoggingToolId}; ");
            sb.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            if (LocationId.HasValue)
                sb.Append($"{nameof(LocationId)} = {LocationId.Value}; ");
            if (GenericId.HasValue)
                sb.Append($"{nameof(GenericId)} = {GenericId.Value}; ");
            sb.Append($"{nameof(WorkOrder)} = {WorkOrder}; ");
            sb.Append($"{nameof(IssuedTime)} = {IssuedTime}; ");
            sb.Append($"{nameof(InTransit)} = {InTransit}; ");
            sb.Append($"{nameof(Quantity)} = {Quantity}; ");
            sb.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");

            return sb.ToString();
        }
    }
}
