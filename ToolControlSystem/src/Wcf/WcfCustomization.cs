/*
 * Carries one saved customization: its id, name, kind, an optional owner and an opaque serialized
 * payload. LogInfo summarizes it without writing out the payload itself.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfCustomization : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public CustomizationTypes CustomizationType { get; set; }

        [DataMember]
        [IsDbForeignKey]
        public int? OwnerId { get; set; }

        [DataMember]
        [ExcludeFromStringCleanup]
        public string SerializedData { get; set; }

        #region ILoggable members

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(CustomizationType)} = {CustomizationType}; ");
            // A null OwnerId marks the customization as shared. For example, OwnerId 12 logs
            // 'OwnerId = 12; ' while null logs 'SHARED; '.
            if (OwnerId != null)
            {
                sb.Append($"{nameof(OwnerId)} = {OwnerId.Value}; ");
            }
            else
            {
                sb.Append(@"SHARED; ");
            }

            // Only the payload's length is written, which keeps a possibly large string out of the
            // log; a null payload adds nothing.
            if (SerializedData != null)
            {
                sb.Append($"{nameof(SerializedData)} Length = {SerializedData.Length}; ");
            }
            return sb.ToString();
        }

        #endregion

        public WcfCustomization(int id, string name, CustomizationTypes customType, int? ownerId, string data)
        {
            ID = id;
            Name = name;
            CustomizationType = customType;
            OwnerId = ownerId;
            SerializedData = data;
        }

        /// <summary>
        /// The parameterless constructor leaves every field at its default, including a null
        /// OwnerId.
        /// </summary>
        public WcfCustomization()
        {
        }
    }
}
