using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the PendingUpdates table: a change waiting to be sent to, or fetched for, the
    /// device at LocationId. UpdateId and ToolId mean what the update type gives them.
    /// </summary>
    [Serializable, DataContract]
    public class WcfPendingUpdate : ILoggable
    {
        public WcfPendingUpdate()
        { }

        public WcfPendingUpdate(PendingUpdateTypes updateType, int updateId, DateTime timeUpdated)
        {
            UpdateType = updateType;
            UpdateId = updateId;
            TimeUpdated = timeUpdated;
        }

        public WcfPendingUpdate(PendingUpdateTypes updateType, int toolId, int locationId, DateTime timeUpdated, int updateId = 0, int secondaryId = 0)
            : this(updateType, updateId, timeUpdated)
        {
            LocationId = locationId;
            ToolId = toolId;
            SecondaryId = secondaryId;
        }

        [DataMember]
        public PendingUpdateTypes UpdateType { get; set; }
        [DataMember]
        public int UpdateId { get; set; }
        [DataMember]
        public int SecondaryId { get; set; }
        [DataMember]
        public int ToolId { get; set; }
        [DataMember]
        public int LocationId { get; set; }
        [DataMember]
        public DateTime TimeUpdated { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(UpdateType)} = {UpdateType}; ");
            sb.Append($"{nameof(UpdateId)} = {UpdateId}; ");
            sb.Append($"{nameof(SecondaryId)} = {SecondaryId}; ");
            sb.Append($"{nameof(ToolId)} = {ToolId}; ");
            sb.Append($"{nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(TimeUpdated)} = {TimeUpdated}; ");

            return sb.ToString();
        }
    }
}
