/*
 * Carries the details of a device joining the service: the connection info, the employee, location
 * and tool involved, the device serial number, and whether a backup is available.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfDeviceJoinServiceInfo
    {
        [DataMember]
        public WcfBasicConnectionInfo ConnectionInfo { get; set; }

        [DataMember]
        public int JoiningEmployeeId { get; set; }

        [DataMember]
        public int JoiningLocationId { get; set; }

        [DataMember]
        public int JoiningToolId { get; set; }

        [DataMember]
        public string JoiningSerialNumber { get; set; }

        [DataMember]
        public bool BackupIsAvailable { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // A null ConnectionInfo makes the ?. expression null, which string concatenation
            // treats as empty, giving 'ConnectionInfo = ; '.
            sb.Append(@"ConnectionInfo = " + ConnectionInfo?.LogInfo() + "; ");
            // The leading newline puts the joining ids on a new line after the connection details.
            sb.Append($"\n{nameof(JoiningEmployeeId)} = {JoiningEmployeeId}; ");
            sb.Append($"{nameof(JoiningLocationId)} = {JoiningLocationId}; ");
            sb.Append($"{nameof(JoiningToolId)} = {JoiningToolId}; ");
            sb.Append(@"JoiningSerialNumber = " + JoiningSerialNumber + "; ");
            sb.Append($"{nameof(BackupIsAvailable)} = {BackupIsAvailable}; ");

            return sb.ToString();
        }
    }
}
