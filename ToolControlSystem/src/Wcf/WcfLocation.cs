using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Locations table. The location type is given when the location is created
    /// and never changes afterwards.
    /// </summary>
    [Serializable, DataContract]
    public class WcfLocation : ILoggable, IActiveScreenObject, IScreenObject, I_IdObject
    {
        /// <summary>
        /// The top of the location tree, which the database creates itself.
        /// </summary>
        private const int RootLocationId = 1;

        public WcfLocation()
        { }

        public WcfLocation(LocationTypes locationType)
        {
            LocationType = locationType;
        }

        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }
        [DataMember]
        public bool Deactivated { get; set; }
        [DataMember]
        public LocationTypes LocationType { get; set; }
        [DataMember]
        public string Name { get; set; }
        [IsDbNullable, DataMember]
        public string CustomerId { get; set; }
        [IsDbNullable, DataMember]
        public string Notes { get; set; }
        [IsDbNullable, DataMember]
        public string Tag { get; set; }
        [IsDbNullable, IsDbForeignKey, DataMember]
        public int? ContactId { get; set; }
        [IsDbNullable, IsDbForeignKey, DataMember]
        public int? TemplateId { get; set; }

        public string DisplayName => Name;

        /// <summary>
        /// The root of the tree may not be deactivated.
        /// </summary>
        public bool IsProtectedLocation()
        {
            return Id == RootLocationId;
        }

        /// <summary>
        /// Returns a log string that provides the value for each property in the object.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            sb.Append(string.Format("{0} = {1}; ", nameof(Deactivated), Deactivated));
            sb.Append(string.Format("{0} = {1}; ", nameof(LocationType), LocationType));
            sb.Append("Name = " + Name + "; ");
            sb.Append("CustomerId = " + CustomerId + "; ");
            sb.Append("Notes = " + Notes + "; ");
            sb.Append("Tag = " + Tag + "; ");
            if (ContactId.HasValue)
                sb.Append(string.Format("{0} = {1}; ", nameof(ContactId), ContactId.Value));
            if (TemplateId.HasValue)
                sb.Append(string.Format("{0} = {1}; ", nameof(TemplateId), TemplateId.Value));
            return sb.ToString();
        }
    }
}
