using System;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class representing all the properties of the Pockets db table
    /// </summary>
    [Serializable]
    public class Pocket
    {
        public int PocketID { get; set; }
        public int Drawer { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int? Tolerance { get; set; }
    }
}
