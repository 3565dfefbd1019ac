/*
 * Links a location, a pallet pocket and a tool pocket by their ids as a data contract, each marked
 * as a database foreign key.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfPallet: ILoggable
    {
        /// <summary>
        /// ToolControl2 ID
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int LocationID { get; set; }
        [IsDbForeignKey]
        [DataMember]
        public int PalletPocketID { get; set; }
        /// <summary>
        /// Tool ID
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int ToolPocketID { get; set; }

        /// <summary>
        /// All three ids are written in this fixed order, even when they are 0.
        /// </summary>
        public string LogInfo()
        {
            var lStringBuilder = new StringBuilder();

            lStringBuilder.Append($"{nameof(LocationID)} = {LocationID}; ");
            lStringBuilder.Append($"{nameof(PalletPocketID)} = {PalletPocketID}; ");
            lStringBuilder.Append($"{nameof(ToolPocketID)} = {ToolPocketID}; ");

            return lStringBuilder.ToString();
        }
    }
}
