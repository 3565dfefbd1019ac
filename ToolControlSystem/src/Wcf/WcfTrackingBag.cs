/*
 * Describes a tracking bag, identified by Id and Tag, and the tools in process it holds.
 * Compartment and NumberOfToolsInProcess are computed from ToolsInProcess and carry no DataMember.
 * They are therefore not sent and are recomputed on each read. LogInfo writes one line per field
 * and one per tool in process.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [System.Serializable, DataContract]
    public class WcfTrackingBag: ILoggable
    {
        /// <summary>
        /// Kept private, so code outside the class must supply an Id.
        /// </summary>
        private WcfTrackingBag() { }

        public WcfTrackingBag(int id)
        {
            Id = id;
        }

        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Tag { get; set; }

        /// <summary>
        /// Joins each tool's compartment; for example, compartments 2, null and 5 give "2, , 5". A
        /// null list gives an empty string.
        /// </summary>
        [ExcludeFromUpdateTest]
        public string Compartment => string.Join(", ", ToolsInProcess?.Select(tip => tip.Compartment)??new List<int?>(0));

        //should normally be 1, but updates may contain multiple tools, especially when kitting
        [DataMember]
        public List<WcfToolInProcess> ToolsInProcess { get; set; }

        /// <summary>
        /// A null list counts as 0.
        /// </summary>
        [ExcludeFromUpdateTest]
        public int NumberOfToolsInProcess => ToolsInProcess?.Count() ?? 0;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"{nameof(Id)} = {Id}");
            sb.AppendLine("Tag = " + Tag);
            // A null list and an empty list both log "ToolsInProcess: EMPTY", because a null count
            // compared with 0 is false.
            if (ToolsInProcess?.Count() > 0)
            {
                foreach (WcfToolInProcess tip in ToolsInProcess)
                {
                    sb.AppendLine("ToolsInProcess: " + tip.LogInfo());
                }
            }
            else
            {
                sb.AppendLine($"ToolsInProcess: EMPTY");
            }


            return sb.ToString();
        }
    }
}
