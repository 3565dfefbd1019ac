/*
 * A unit of measure: its id, a delete flag, its display text and whether quantities in this unit
 * may hold decimals. It also serves as a screen object and as an id object for collections.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfUnit: ILoggable, IScreenObject, I_IdObject
    {
        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        [DataMember]
        public bool AllowDecimals { get; set; }

        public string DisplayName => CustomText.ToString();

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(AllowDecimals)} = {AllowDecimals}; ");

            // CustomText is logged last, and only when present.
            if (CustomText != null)
                sb.Append($"{nameof(CustomText)} = {CustomText.LogInfo()}; ");

            return sb.ToString();
        }
    }
}
