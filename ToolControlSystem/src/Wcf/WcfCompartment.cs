/*
 * Describes one compartment at a location by its id, type, number and, optionally, the tool it
 * holds. Derived types build on its constructor and extend its virtual LogInfo.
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
    public class WcfCompartment : ILoggable
    {
        /// <summary>
        /// Bounds for compartment numbers, 1 to 127 inclusive; the constructor here does not check
        /// CompartmentNumber against them.
        /// </summary>
        public static int COMPARTMENT_NUMBER_MIN = 1;
        public static int COMPARTMENT_NUMBER_MAX = 127;

        /// <summary>
        /// Protected, so only derived types such as WcfCompartmentUpdate can create an empty
        /// instance.
        /// </summary>
        protected WcfCompartment()
        {
        }

        public WcfCompartment(int id, int locationId, CompartmentTypes type, int compartmentNumber, int? toolId = null)
        {
            ID = id;
            LocationID = locationId;
            Type = type;
            CompartmentNumber = compartmentNumber;
            ToolID = toolId;
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }

        [IsDbForeignKey]
        [DataMember]
        public int LocationID { get; set; }

        [DataMember]
        public CompartmentTypes Type { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int CompartmentNumber { get; set; }

        [IsDbForeignKey]
        [DataMember]
        public int? ToolID { get; set; }

        #region ILoggable

        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(LocationID)} = {LocationID}; ");
            sb.Append($"{nameof(CompartmentNumber)} = {CompartmentNumber}; ");
            sb.Append($"{nameof(Type)} = {Type}; ");
            // A compartment with no tool leaves ToolID out of the log text entirely.
            if (ToolID != null)
            {
                sb.Append($"{nameof(ToolID)} = {ToolID.Value}; ");
            }
            return sb.ToString();
        }

        #endregion
    }
}
