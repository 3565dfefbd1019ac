/*
 * Bundles what a kiosk receives about its own setup: location, contact employee, service
 * parameters, configuration, two user-defined field titles, status types and a past-due limit in
 * minutes. LogInfo writes each part on its own line.
 */
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfKioskInfo : ILoggable
    {
        // A kiosk can only see itself, so no need to transfer its Id
        [DataMember]
        public WcfLocation DeviceLocation { get; set; }

        [DataMember]
        public WcfEmployee ContactEmployee { get; set; }

        [DataMember]
        public WcfServiceParameters ServiceParameters { get; set; }

        [DataMember]
        public WcfConfig DeviceConfig { get; set; }

        [DataMember]
        public string UserDefinedFieldTitle01 { get; set; }

        [DataMember]
        public string UserDefinedFieldTitle02 { get; set; }

        [DataMember]
        public WcfStatusType[] StatusTypes { get; set; }

        [DataMember]
        public int IssuedToolsPastDueTimeMinutes { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // The null-conditional calls let a missing nested object log as an empty value, e.g.
            // "DeviceLocation = ; ".
            sb.AppendLine("DeviceLocation = " + DeviceLocation?.LogInfo() + "; ");
            sb.AppendLine("ContactEmployee = " + ContactEmployee?.LogInfo() + "; ");
            sb.AppendLine("ServiceParameters = " + ServiceParameters?.LogInfo() + "; ");
            sb.AppendLine("DeviceConfig = " + DeviceConfig?.LogInfo() + "; ");
            sb.AppendLine("UserDefinedFieldTitle01 = " + UserDefinedFieldTitle01 + "; ");
            sb.AppendLine("UserDefinedFieldTitle02 = " + UserDefinedFieldTitle02 + "; ");
            sb.AppendLine($"{nameof(IssuedToolsPastDueTimeMinutes)} = {IssuedToolsPastDueTimeMinutes}; ");
            // Each status type adds its own log line after the scalar values.
            foreach (WcfStatusType statusType in StatusTypes)
            {
                sb.AppendLine(statusType.LogInfo());
            }
            return sb.ToString();
        }
    }
}
