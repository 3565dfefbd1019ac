/*
 * Groups a device-side and a service-side default tool record with a master tool update, and
 * LogInfo writes each of the three on its own line.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfDevicePartNumberSyncInfo
    {
        [DataMember]
        public WcfDefaultTool DeviceDefaultTool { get; set; }

        [DataMember]
        public WcfDefaultTool ServiceDefaultTool { get; set; }

        [DataMember]
        public WcfMasterToolUpdate MasterToolUpdate { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // A null member leaves its line ending in '= ; ', because ?. yields null and
            // interpolation prints null as empty.
            sb.AppendLine($"{nameof(DeviceDefaultTool)} = {DeviceDefaultTool?.LogInfo()}; ");
            sb.AppendLine($"{nameof(ServiceDefaultTool)} = {ServiceDefaultTool?.LogInfo()}; ");
            sb.AppendLine($"{nameof(MasterToolUpdate)} = {MasterToolUpdate?.LogInfo()}; ");
            return sb.ToString();
        }
    }
}
