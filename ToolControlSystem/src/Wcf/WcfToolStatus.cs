/*
 * Carries one status applied to a tool: tool and status ids, an optional integer Info, an optional
 * employee and the time it was applied. DateApplied is excluded from match tests, and EmployeeID
 * is marked as nullable in the database.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfToolStatus: ILoggable
    {
        [ExcludeFromUpdateTest, DataMember]
        public int ToolID { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public int StatusID { get; set; }
        [DataMember]
        public int? Info { get; set; }

        [IsDbNullable, DataMember]
        public int? EmployeeID { get; set; }

        [ExcludeFromMatchTest, DataMember]
        public DateTime DateApplied { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(ToolID)} = {ToolID}; ");
            sb.Append($"{nameof(StatusID)} = {StatusID}; ");
            // Info is skipped when null.
            if (Info.HasValue)
                sb.Append($"{nameof(Info)} = {Info.Value}; ");
            // EmployeeID is always written, so a null prints as "EmployeeID = ; ".
            sb.Append($"{nameof(EmployeeID)} = {EmployeeID}; ");
            sb.Append($"{nameof(DateApplied)} = {DateApplied}; ");

            return sb.ToString();
        }
    }
}
