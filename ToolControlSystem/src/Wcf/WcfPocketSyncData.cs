/*
 * Pairs a pocket and its region of interest with the local ids of the pocket, the region and a
 * tool.
 */
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfPocketSyncData
    {
        [DataMember]
        public WcfPocket Pocket { get; set; }
        [DataMember]
        public WcfRoi Roi { get; set; }
        [DataMember]
        public int LocalPocketID { get; set; }
        [DataMember]
        public int LocalRoiID { get; set; }
        [DataMember]
        public int LocalToolID { get; set; }

        public string LogInfo()
        {
            var lStringBuilder = new StringBuilder();
            // Each entry goes on its own line. A null Pocket or Roi leaves nothing after the "=",
            // e.g. "Pocket (LocalID 3) = ; ".
            lStringBuilder.AppendLine($"{nameof(Pocket)} (LocalID {LocalPocketID}) = {Pocket?.LogInfo()}; ");
            lStringBuilder.AppendLine($"{nameof(Roi)} (LocalID {LocalRoiID}) = {Roi?.LogInfo()}; ");
            lStringBuilder.AppendLine($"{nameof(LocalToolID)} {LocalToolID}; ");

            return lStringBuilder.ToString();
        }
    }
}
