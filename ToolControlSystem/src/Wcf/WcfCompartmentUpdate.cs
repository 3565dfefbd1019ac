/*
 * Extends a compartment with an IsDeleting flag, so the same message shape can carry both changes
 * and removals. It can be built from raw values or copied from an existing compartment, and Clone
 * returns an independent copy.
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
    public class WcfCompartmentUpdate : WcfCompartment
    {
        private WcfCompartmentUpdate()
        {
        }

        public WcfCompartmentUpdate(int id, int locationId, CompartmentTypes type, int compartmentNumber, int? toolId = null,
            bool isDeleting = false)
            : base(id, locationId, type, compartmentNumber, toolId)
        {
            IsDeleting = isDeleting;
        }

        /// <summary>
        /// Copies the five compartment fields from the given instance; a null compartment throws
        /// NullReferenceException before any field is set.
        /// </summary>
        public WcfCompartmentUpdate(WcfCompartment compartment, bool isDeleting = false)
            : this(compartment.ID, compartment.LocationID, compartment.Type, compartment.CompartmentNumber,
            compartment.ToolID, isDeleting)
        {
        }

        public WcfCompartmentUpdate Clone()
        {
            // Every field is a value type or a nullable int, so the copy shares no state with the
            // original.
            return new WcfCompartmentUpdate(ID, LocationID, Type, CompartmentNumber, ToolID, IsDeleting);
        }

        /// <summary>
        /// Signifies these compartments are being deleted and should be removed on the receiving computer.
        /// </summary>
        [DataMember]
        [ExcludeFromMatchTest]
        public bool IsDeleting { get; set; }


        #region ILoggable

        public override string LogInfo()
        {
            StringBuilder sb = new StringBuilder(base.LogInfo());
            sb.Append($"{nameof(IsDeleting)} = {IsDeleting}; ");
            return sb.ToString();
        }

        #endregion
    }
}
