/*
 * Defines the connection details exchanged over WCF: the software version and streaming port, the
 * database settings, and the service host settings. WcfAdminConnectionInfo bundles all three so
 * that one call can hand over a whole connection. Each class renders its own log text, and the
 * wrapper joins the three, writing a fixed phrase for any part that is missing. ConnectionURL and
 * ComputerNameAndConnectionURL carry no DataMember, so the data contract serializer leaves them
 * out and ConnectionURL is null after deserialization.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Container class to hold basic connection info (subset of WcfAdminConnectionInfo)
    /// </summary>
    [DataContract]
    public class WcfBasicConnectionInfo
    {
        public WcfBasicConnectionInfo(string softwareVersion, int streamingPort)
        {
            this.SoftwareVersion = softwareVersion;
            this.StreamingPort = streamingPort;
        }

        [DataMember]
        public string SoftwareVersion { get; set; }
        [DataMember]
        public int StreamingPort { get; set; }

        /// <summary>
        /// Follows the same 'name: value; ' pattern as the other classes, so the wrapper can join
        /// the pieces directly.
        /// </summary>
        public string LogInfo()
        {
            return $"{nameof(this.SoftwareVersion)}: {this.SoftwareVersion}; {nameof(this.StreamingPort)}: {this.StreamingPort}; ";
        }
    }

    /// <summary>
    /// Container class to hold DB connection info for use over WCF
    /// </summary>
    [DataContract]
    public class WcfDbConnectionInfo
    {
        /// <summary>
        /// Server, database, account and credentials are all strings, so passing them in the wrong
        /// order still compiles.
        /// </summary>
        public WcfDbConnectionInfo(bool useService, string server, string database, string account, string credentials)
        {
            this.UseServiceForDbCalls = useService;
            this.Server = server;
            this.Database = database;
            this.Account = account;
            this.Credentials = credentials;
        }
        [DataMember]
        public bool UseServiceForDbCalls { get; set; }
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public string Database { get; set; }
        [DataMember]
        public string Account { get; set; }
        [DataMember]
        public string Credentials { get; set; }

        /// <summary>
        /// Credentials are not included; only the flag, server, database and account are written.
        /// </summary>
        public string LogInfo()
        {
            return $"{nameof(this.UseServiceForDbCalls)}: {this.UseServiceForDbCalls}; {nameof(this.Server)}: {this.Server}; {nameof(this.Database)}: {this.Database}; {nameof(this.Account)}: {this.Account}; ";
        }
    }

    /// <summary>
    /// Container class to hold Service Client info
    /// </summary>
    [DataContract]
    public class WcfServiceInfo
    {
        /// <summary>
        /// Both ports are ints, so the order at the call site alone decides which one is the main
        /// port and which the streaming port.
        /// </summary>
        public WcfServiceInfo(string serviceName, string computerName, int port, int streamingPort, string fileServerPath, bool disableAttachments)
        {
            this.ServiceName = serviceName;
            this.ComputerName = computerName;            
            this.Port = port;
            this.StreamingPort = streamingPort;
            this.FileServerPath = fileServerPath;
            this.DisableAttachments = disableAttachments;
        }

        [DataMember]
        public string ServiceName { get; set; }
        [DataMember]
        public string ComputerName { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public int StreamingPort { get; set; }
        [DataMember]
        public string FileServerPath { get; set; }
        [DataMember]
        public bool DisableAttachments { get; set; }

        /// <summary>
        /// Properties that do not need to go over the wire, but still convenient to store here
        /// </summary>
        public string ConnectionURL { get; set; }

        /// <summary>
        /// Convenience prop, not used when sent over wire
        /// </summary>
        public string ComputerNameAndConnectionURL
        {
            // Example: ConnectionURL "A" with ComputerName "B" gives "A (B)"; ComputerName "B"
            // alone gives "B"; otherwise ConnectionURL is returned as it is, which may be null or
            // empty.
            get
            {
                if (!string.IsNullOrEmpty(ConnectionURL) && !string.IsNullOrEmpty(ComputerName))
                {
                    return $"{ConnectionURL} ({ComputerName})";
                }
                else if (!string.IsNullOrEmpty(ComputerName))
                {
                    return $"{ComputerName}";
                }
                else
                {
                    return ConnectionURL;
                }
            }
        }

        /// <summary>
        /// Includes ConnectionURL even though it is not serialized, so a log written before sending
        /// can differ from one written after a round trip.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder logOutput = new StringBuilder();

            logOutput.Append($"{nameof(this.ServiceName)}: {this.ServiceName}; ");
            logOutput.Append($"{nameof(this.ComputerName)}: {this.ComputerName}; ");
            logOutput.Append($"{nameof(this.ConnectionURL)}: {this.ConnectionURL}; ");
            logOutput.Append($"{nameof(this.Port)}: {this.Port}; ");
            logOutput.Append($"{nameof(this.StreamingPort)}: {this.StreamingPort}; ");
            logOutput.Append($"{nameof(this.FileServerPath)}: {this.FileServerPath}; ");
            logOutput.Append($"{nameof(this.DisableAttachments)}: {this.DisableAttachments}; ");

            return logOutput.ToString();
        }
    }
    
    /// <summary>
    /// Wrapping class for holding all info relevant to a connection.  Used
    /// by Admin App so we only need a single method call to switch 
    /// connections
    /// </summary>
    [DataContract]
    public class WcfAdminConnectionInfo
    {
        /// <summary>
        /// Stores the three parts as given. Any of them may be null, which LogInfo tolerates.
        /// </summary>
        public WcfAdminConnectionInfo(WcfBasicConnectionInfo connectionInfo, WcfDbConnectionInfo dbInfo, WcfServiceInfo serviceInfo)
        {
            this.ConnectionInfo = connectionInfo;
            this.DbInfo = dbInfo;
            this.ServiceInfo = serviceInfo;
        }

        [DataMember]
        public WcfBasicConnectionInfo ConnectionInfo { get; set; }
        [DataMember]
        public WcfDbConnectionInfo DbInfo { get; set; }
        [DataMember]
        public WcfServiceInfo ServiceInfo { get; set; }

        public string LogInfo()
        {
            // Null-conditional calls with a fallback phrase let a partly filled wrapper be logged
            // without throwing.
            return $"{(ConnectionInfo?.LogInfo() ?? "ConnectionInfo null")} {(DbInfo?.LogInfo() ?? "DbInfo null")}; {(ServiceInfo?.LogInfo() ?? "ServiceInfo null")}; ";
        }

    }
}
