/*
 * Groups what a drop-off device receives at log-in into one WCF contract: the employee, an array
 * of permission flags and the configuration.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [System.Serializable]
    public class WcfDropOffDeviceLogInInfo
    {
        [DataMember]
        public WcfEmployee Employee { get; set; }
        [DataMember]
        public bool[] Permissions { get; set; }
        [DataMember]
        public WcfConfig Configuration { get; set; }
    }

}
