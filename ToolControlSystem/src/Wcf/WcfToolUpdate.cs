/*
 * Bundles all changes to one tool for a single call: the tool itself, its maintenance and status
 * records, an issued-tool record with a flag to apply it, kit links, and optional quantity and
 * pocket updates. LogInfo builds multi-line log text, one line per nested record, and skips each
 * part that is null.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfToolUpdate
    {
        [DataMember]
        public int ToolID { get; set; }
        [DataMember]
        public WcfTool Tool { get; set; }
        [DataMember]
        public WcfToolMaintenance[] ToolMaintenances { get; set; }
        [DataMember]
        public WcfToolStatus[] ToolStatuses { get; set; }
        [DataMember]
        public WcfIssuedTool IssuedTool { get; set; }
        [DataMember]
        public bool UpdateIssuedTool { get; set; }
        [DataMember]
        public WcfToolsParentChild[] KitTools { get; set; }
        [DataMember]
        public decimal? QuantityUpdate { get; set; }
        [DataMember]
        public int? PocketIdUpdate { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            // With a Tool present, its own LogInfo stands in for ToolID and ends the line;
            // otherwise only the id is written.
            if (Tool != null)
                sb.AppendLine($"{Tool.LogInfo()}");
            else
                sb.Append($"{nameof(ToolID)}: {ToolID}; ");

            if (ToolMaintenances != null)
            {
                // The count comes first, then each record's text on its own line.
                sb.Append($"{nameof(ToolMaintenances)} count {ToolMaintenances.Count()}; ");

                foreach (WcfToolMaintenance maint in ToolMaintenances)
                    sb.AppendLine($"{maint.LogInfo()}");
            }

            if (ToolStatuses != null)
            {
                sb.Append($"{nameof(ToolStatuses)} count {ToolStatuses.Count()}; ");

                foreach(WcfToolStatus status in ToolStatuses)
                    sb.AppendLine($"{status.LogInfo()}");
            }

            // Written every time, even when IssuedTool is null.
            sb.Append($"{nameof(UpdateIssuedTool)}: {UpdateIssuedTool}; ");

            if (IssuedTool != null)
                sb.Append($"IssuedTool: {IssuedTool.LogInfo()}; ");

            if (KitTools != null)
            {
                // All kit links go on one line, joined by commas.
                sb.AppendLine($"{nameof(KitTools)} count {KitTools.Count()} = {string.Join(",", KitTools.Select(kt => kt.LogInfo()))}; ");
            }

            // Tracks whether quantity or pocket text was written, so that a closing newline is
            // added only after it.
            bool logData = false;

            if (QuantityUpdate.HasValue)
            {
                sb.Append($"{nameof(QuantityUpdate)}: {QuantityUpdate}; ");
                logData = true;
            }

            if (PocketIdUpdate.HasValue)
            {
                sb.Append($"{nameof(PocketIdUpdate)}: {PocketIdUpdate}; ");
                logData = true;
            }

            if (logData)
                sb.Append(Environment.NewLine);

            return sb.ToString();
        }
    }
}
