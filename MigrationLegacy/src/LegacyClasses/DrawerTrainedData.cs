using System;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class representing all the properties of the DrawersTrained db table
    /// </summary>
    [Serializable]
    public class DrawerTrainedData
    {
        public int DrawerID { get; set; }
        public bool CamerasTrained { get; set; }
        public bool AbsentSigTrained { get; set; }
        public bool PresentSigTrained { get; set; }
        /// <summary>
        /// NumTools is null when its column is DBNull. The three flags must always hold a value.
        /// </summary>
        public int? NumTools { get; set; }
   }
}
