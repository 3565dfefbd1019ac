/*
 * Stores one pocket's trained signature, its constants, the training type and the update time. It
 * renders them all as one line of log text.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfPocketSignature: ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int PocketID { get; set; }
        [DataMember]
        public DateTime TimeUpdated { get; set; }
        [DataMember]
        public PocketTrainingTypes TrainingType { get; set; }
        [DataMember]
        public string Signature { get; set; }
        [DataMember]
        public string Constants { get; set; }
        public string LogInfo()
        {
            var lStringBuilder = new StringBuilder();

            lStringBuilder.Append($"{nameof(PocketID)} = {PocketID}; ");
            // ToLocalTime converts a value of unspecified kind as if it were UTC. The result shows
            // year/month/day with 24-hour time to the minute.
            lStringBuilder.Append($"{nameof(TimeUpdated)} = {TimeUpdated.ToLocalTime():yyyy/MM/dd HH:mm} (local); ");
            lStringBuilder.Append($"{nameof(TrainingType)} = {TrainingType}; ");
            lStringBuilder.Append($"{nameof(Signature)} = {Signature}; ");
            lStringBuilder.Append($"{nameof(Constants)} = {Constants}; ");

            return lStringBuilder.ToString();
        }
    }
}
