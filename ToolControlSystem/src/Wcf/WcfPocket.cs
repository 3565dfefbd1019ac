using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Data record for a foam pocket, linking a location, drawer, region of interest and master
    /// tool.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPocket: ILoggable
    {
        /// <summary>
        /// The database ID
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }
        /// <summary>
        /// The ToolControl2 ID
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int LocationID { get; set; }
        /// <summary>
        /// Foam drawer this pocket belongs to - this is the physical drawer number that relates to the position in the tool control, normally one drawer above what is labeled on the drawer itself, but can vary based on the tpye of kit
        /// </summary>
        [DataMember]
        public int Drawer { get; set; }
        [IsDbNullable]

        /// <summary>
        /// Hole size tolerance for the pocket.
        /// </summary>
        [DataMember]
        public int? Tolerance { get; set; }
        [IsDbForeignKey]
        /// <summary>
        /// RegionOfInterest ID
        /// </summary>
        [DataMember]
        public int ROIID { get; set; }
        /// <summary>
        /// Tool ID
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int MasterToolID { get; set; }
        /// <summary>
        /// This property tracks the part number for a foam file that is associated with the pocket. We have the ability to assign a specific foam file to be used by the Scan To Prepare process (STP) to be used for diassambly/assembly/etc.
        /// </summary>
        [DataMember]
        public string FoamFilePartNumber { get; set; }
        /// <summary>
        /// This property tracks the revision number for a foam file that is associated with the pocket. We have the ability to assign a specific foam file to be used by the Scan To Prepare process (STP) to be used for diassambly/assembly/etc.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public int? FoamFileSNumber { get; set; }

        /// <summary>
        /// Builds a one-line log text; Tolerance is left out when null, while a null
        /// FoamFileSNumber still writes its name with an empty value.
        /// </summary>
        public string LogInfo()
        {
            var lStringBuilder = new StringBuilder();

            lStringBuilder.Append($"{nameof(ID)} = {ID}; ");
            lStringBuilder.Append($"{nameof(LocationID)} = {LocationID}; ");
            lStringBuilder.Append($"{nameof(Drawer)} = {Drawer}; ");
            if (Tolerance != null)
            {
                lStringBuilder.Append($"{nameof(Tolerance)} = {Tolerance.Value}; ");
            }
            lStringBuilder.Append($"{nameof(ROIID)} = {ROIID}; ");
            lStringBuilder.Append($"{nameof(MasterToolID)} = {MasterToolID}; ");
            lStringBuilder.Append($"{nameof(FoamFilePartNumber)} = {FoamFilePartNumber}; ");
            lStringBuilder.Append($"{nameof(FoamFileSNumber)} = {FoamFileSNumber}; ");

            return lStringBuilder.ToString();
        }
    }
}
