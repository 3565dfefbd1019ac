/*
 * Records a badge scanner format: when its configuration was last written and whether string
 * formatting is used, with Active telling whether any configuration was supplied. The public
 * constructor sets Active from its inputs. LogInfo prints the details only for an active format.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfBadgeScannerFormat : ILoggable
    {
        public WcfBadgeScannerFormat(DateTime? configFileTimeStamp, bool? useStringFormatting)
        {
            // Both values must be present; if either one is null the format becomes inactive and
            // the other value is discarded.
            if (configFileTimeStamp != null && useStringFormatting != null)
            {
                // Trim to seconds as some system ms resolution may be greater than the file system.
                ConfigFileTimeStamp = DateTimeTrimmer.TrimToSeconds(configFileTimeStamp.Value);
                UseStringFormatting = useStringFormatting.Value;
                Active = true;
            }
            else
            {
                ConfigFileTimeStamp = DateTime.MinValue;
                UseStringFormatting = false;
                Active = false;
            }
        }

        /// <summary>
        /// Private, so outside code has to go through the public constructor, which always sets
        /// Active.
        /// </summary>
        private WcfBadgeScannerFormat()
        {
        }

        #region Public Properties

        [DataMember]
        public DateTime ConfigFileTimeStamp { get; set; }

        [DataMember]
        public bool UseStringFormatting { get; set; }

        [DataMember]
        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        public bool Active { get; set; }

        #endregion

        #region ILoggable Members

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Active)} = {Active}; ");
            if (Active)
            {
                // The hh specifier is the 12-hour clock with no AM/PM marker, so 14:30 prints as
                // 02:30; the tick count next to it gives the exact value.
                sb.Append($"{nameof(ConfigFileTimeStamp)} = {ConfigFileTimeStamp:MM/dd/yyyy hh:mm} (ticks: {ConfigFileTimeStamp.Ticks}); ");
                sb.Append($"{nameof(UseStringFormatting)} = {UseStringFormatting}; ");
            }
            return sb.ToString();
        }

        #endregion
    }
}
