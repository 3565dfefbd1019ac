/*
 * Pairs two integer ids as a serializable data contract; LogInfo renders them on one line, e.g.
 * "Id1: 3 Id2: 7; ".
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfIdRelation: ILoggable
    {
        [DataMember]
        public int Id1 { get; set; }
        [DataMember]
        public int Id2 { get; set; }

        public string LogInfo()
        {
            return $"{nameof(Id1)}: {Id1} {nameof(Id2)}: {Id2}; ";
        }
    }
}
