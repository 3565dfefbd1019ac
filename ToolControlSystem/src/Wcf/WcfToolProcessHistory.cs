/*
 * Carries one tool process history record in DataContract form: an Id, an optional ToolID or
 * PersonalToolID, a start time, an optional completion time and an originator. Only CompletionTime
 * lacks ExcludeFromUpdateTest. LogInfo flattens the record into one string for logging.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfToolProcessHistory: ILoggable
    {
        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public int? ToolID { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public int? PersonalToolID { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public DateTime StartTime { get; set; }
        [DataMember]
        public DateTime? CompletionTime { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public int OriginatorID { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(Id)} = {Id};");
            sb.Append($"{nameof(ToolID)} = {ToolID};");
            sb.Append($"{nameof(PersonalToolID)} = {PersonalToolID};");
            sb.Append($"{nameof(StartTime)} = {StartTime};");
            // A null CompletionTime formats as empty, giving "CompletionTime = ;". Unlike the
            // other LogInfo methods here, entries end with ";" and no space.
            sb.Append($"{nameof(CompletionTime)} = {CompletionTime};");
            sb.Append($"{nameof(OriginatorID)} = {OriginatorID};");

            return sb.ToString();
        }
    }
}
