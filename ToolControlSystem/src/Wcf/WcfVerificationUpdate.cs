/*
 * Carries a verification with a delete flag and the master tool ids it is assigned to for issue
 * and for return.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [System.Serializable, DataContract]
    public class WcfVerificationUpdate
    {
        [DataMember]
        public WcfVerification Verification { get; set; }
        [DataMember]
        public bool Delete { get; set; }
        [DataMember]
        public int[] MasterToolIdsForIssue { get; set; }
        [DataMember]
        public int[] MasterToolIdsForReturn { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            // When Verification is null, its text is simply left out.
            if (Verification != null)
                sb.Append($"{Verification.LogInfo()}");

            sb.Append($"{nameof(Delete)} = {Delete}; ");

            // The log gives the full count but lists at most the first ten ids. For example, 12
            // ids print "Assigned to 12 tools for issue: " followed by the first ten only.
            if (MasterToolIdsForIssue != null)
                sb.Append($"Assigned to {MasterToolIdsForIssue.Length} tools for issue: {string.Join(", ", MasterToolIdsForIssue.Take(10))}; ");

            if (MasterToolIdsForReturn != null)
                sb.Append($"Assigned to {MasterToolIdsForReturn.Length} tools for return: {string.Join(", ", MasterToolIdsForReturn.Take(10))}; ");

            return sb.ToString();
        }
    }
}
