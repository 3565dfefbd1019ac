using System.Collections.Generic;

using System.Text;
using ToolControlSystem.Enums;
using ToolControlGUI.Printer;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Local admin settings that are serialized to the XML preferences file.
    /// </summary>
    [System.Serializable]
    public class AdminPreferences
    {
        ///<summary>
        /// Parameterless constructor must be public so it can be serialized
        ///</summary>
        public AdminPreferences()
        {
            // The value 0 is the default Languages value.
            Language = 0;
            StoreDatabaseInMemory = false; //default to storing database on disk, so logging will be persisted
            ServiceOptions = new List<AdminServiceConnectionInfo>();
            LocalFileServers = new List<string>();

            //default printers not set here as printer installer is in control of them
        }

        public Languages Language { get; set; }

        public bool StoreDatabaseInMemory { get; set; }

        public List<AdminServiceConnectionInfo> ServiceOptions { get; set; }

        public List<string> LocalFileServers { get; set; }

        /// <summary>
        /// Left null by the constructor, so readers must handle missing printers.
        /// </summary>
        public List<PrinterConfig> Printers { get; set; }

        /// <summary>
        /// Builds a multi-line summary for the logs. Null lists are skipped, and the printers are
        /// not included.
        /// </summary>
        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"AdminPreferences");
            sb.AppendLine($"{nameof(Language)} = {Language}; ");
            sb.AppendLine($"{nameof(StoreDatabaseInMemory)} = {StoreDatabaseInMemory}; ");
            sb.AppendLine("ServiceOptions: ");
            if(ServiceOptions != null)
            {
                foreach (var serviceOption in ServiceOptions)
                {
                    sb.AppendLine($"{serviceOption.LogInfo()}");
                }
            }
            sb.AppendLine("LocalFileServers: ");
            if(LocalFileServers != null)
            {
                foreach (var localFileServer in LocalFileServers)
                {
                    sb.AppendLine($"{localFileServer}");
                }
            }
            //printers not logged
            return sb.ToString();
        }
    }
}
