using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Signature string for one master tool.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterToolData: ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int MasterToolId { get; set; }

        /// <summary>
        /// Signature constants are bit values that are passed between Client and Service
        /// When the constants are processed in LocationRecommendationProfile they form a unique number identity for each signature
        /// When LocationRecommendationTool constants are processed they form a unique number identity for each comparison to LocationRecommendationProfile signature
        /// A successful match is performed using bitwise Xor/Or conditions
        /// </summary>
        [DataMember]
        public string SignatureConstants { get; set; }

        /// <summary>
        /// True for both null and empty signatures.
        /// </summary>
        [ExcludeFromUpdateTest]
        public bool AllValuesEmpty => string.IsNullOrEmpty(SignatureConstants);

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(MasterToolId)} = {MasterToolId}; ");
            sb.Append("SignatureConstants = " + SignatureConstants + "; ");
            return sb.ToString();
        }
    }
}
