/*
 * Carries a tool id and an event time as public contract fields.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfRoiRequest
    {
        [DataMember]
        public int ToolId;
        [DataMember]
        public DateTime EventTime;
    }
}
