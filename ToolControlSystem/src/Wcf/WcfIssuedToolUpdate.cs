/*
 * Describes one issue or return of an issued tool for an employee, as a WCF contract that can
 * write its own log line.
 */
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [System.Serializable]
    public class WcfIssuedToolUpdate : ILoggable
    {
        [DataMember]
        public WcfIssuedTool IssuedTool { get; set; }

        [DataMember]
        public int EmployeeId { get; set; }

        /// <summary>
        /// Number to issue (0 for none)
        /// </summary>
        [DataMember]
        public decimal QuantityToIssue { get; set; }

        /// <summary>
        /// Number to return (0 for none)
        /// </summary>
        [DataMember]
        public decimal QuantityToReturn { get; set; }

        /// <summary>
        /// Both quantities default to zero, which means nothing is issued or returned. They are
        /// decimal, so fractional amounts pass through unchanged.
        /// </summary>
        public WcfIssuedToolUpdate(WcfIssuedTool issuedTool, int employeeId, decimal quantityToIssue = 0, decimal quantityToReturn = 0)
        {
            this.IssuedTool = issuedTool;
            this.EmployeeId = employeeId;
            this.QuantityToIssue = quantityToIssue;
            this.QuantityToReturn = quantityToReturn;
        }

        /// <summary>
        /// The issued tool's own log text comes first when the tool is set. Employee id and both
        /// quantities are always appended, so a null tool yields only those three entries.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder logOutput = new StringBuilder();
            if (IssuedTool != null)
            {
                logOutput.Append(IssuedTool.LogInfo());
            }

            logOutput.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            logOutput.Append($"{nameof(QuantityToIssue)} = {QuantityToIssue}; ");
            logOutput.Append($"{nameof(QuantityToReturn)} = {QuantityToReturn}; ");

            return logOutput.ToString();
        }
    }
}
