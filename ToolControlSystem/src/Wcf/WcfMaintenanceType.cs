/*
 * Carries a maintenance type's id, delete flag and custom text for WCF transfer and screen
 * display, and builds its log line.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using Common;
using ToolControlSystem.Interfaces;
namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfMaintenanceType : ILoggable, IScreenObject, I_IdObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        public string DisplayName
        {
            get
            {
                // CustomText must be set before this is read, or a NullReferenceException is
                // thrown here. LogInfo, by contrast, simply skips a null CustomText.
                return CustomText.ToString();
            }
        }

        /// <summary>
        /// Returns a log string that provides the value for each property in the object.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            sb.Append(string.Format("{0} = {1}; ", nameof(Delete), Delete));
            if (CustomText != null)
                sb.Append("CustomText = " + CustomText.LogInfo() + "; ");

            return sb.ToString();
        }
    }
}
