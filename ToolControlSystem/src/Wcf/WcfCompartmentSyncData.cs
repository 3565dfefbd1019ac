using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Pairs a compartment with its ID on the sending machine, so the receiver can map its own ID
    /// back to the local one.
    /// </summary>
    [DataContract]
    public class WcfCompartmentSyncData
    {
        private WcfCompartmentSyncData()
        {
        }

        public WcfCompartmentSyncData(WcfCompartment compartment, int localCompartmentID)
        {
            Compartment = compartment;
            LocalCompartmentID = localCompartmentID;
        }

        [DataMember]
        public WcfCompartment Compartment { get; set; }

        [DataMember]
        public int LocalCompartmentID { get; set; }

        /// <summary>
        /// Creates a log friendly description of this instance.
        /// </summary>
        /// <returns>
        /// A string that contains a log friendly description of this instance.
        /// </returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // AppendLine ends the entry with a newline. A null compartment logs an empty value.
            sb.AppendLine($"{nameof(Compartment)} (LocalID {LocalCompartmentID}) = {Compartment?.LogInfo()}; ");
            return sb.ToString();
        }
    }
}
