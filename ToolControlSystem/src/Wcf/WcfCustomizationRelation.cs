/*
 * Links an owner id to a customization id for a given customization type, and logs all three
 * values on one line.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfCustomizationRelation : ILoggable
    {
        [DataMember]
        public int OwnerId { get; set; }

        [DataMember]
        public CustomizationTypes Type { get; set; }

        [DataMember]
        public int CustomizationId { get; set; }

        /// <summary>
        /// Private, so outside code must supply all three values through the public constructor.
        /// </summary>
        private WcfCustomizationRelation()
        {
        }

        public WcfCustomizationRelation(int ownerId, int customizationId, CustomizationTypes type)
        {
            OwnerId = ownerId;
            CustomizationId = customizationId;
            Type = type;
        }

        #region ILoggable members

        public string LogInfo()
        {
            // Uses 'name: value' pairs with no trailing separator, unlike the 'name = value; '
            // form used elsewhere here.
            return $"{nameof(OwnerId)}: {OwnerId}; {nameof(Type)}: {Type}; {nameof(CustomizationId)}: {CustomizationId}";
        }

        #endregion
    }
}
