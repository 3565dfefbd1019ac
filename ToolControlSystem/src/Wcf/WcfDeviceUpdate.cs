/*
 * Bundles optional device, tool, master tool, default tool and parent location changes into one
 * WCF data contract, and builds a log line from whichever of those parts are set.
 */
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfDeviceUpdate
    {
        [DataMember]
        public WcfDevice Device { get; set; }
        [DataMember]
        public WcfTool Tool { get; set; }
        [DataMember]
        public WcfMasterTool MasterTool { get; set; }
        [DataMember]
        public WcfDefaultTool DefaultTool { get; set; }
        [DataMember]
        public int? ParentLocationId { get; set; }

        /// <summary>
        /// Appends the log text of each non-null part in a fixed order, then the parent location id
        /// if it has a value. An id of zero still counts as present.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder logText = new StringBuilder();
            if (Device != null)
            {
                logText.Append(Device.LogInfo());
            }

            if (!(Tool is null))
            {
                logText.Append(Tool.LogInfo());
            }

            if (!(MasterTool is null))
            {
                logText.Append(MasterTool.LogInfo());
            }

            if (DefaultTool != null)
            {
                logText.Append(DefaultTool.LogInfo());
            }

            if (ParentLocationId.HasValue)
            {
                logText.Append($"{nameof(ParentLocationId)} : {ParentLocationId}; ");
            }

            // Reached only when every part was null or unset, so the returned log text is never
            // empty.
            if (logText.Length == 0)
            {
                logText.Append("All update items were null");
            }

            return logText.ToString();
        }
    }

}
