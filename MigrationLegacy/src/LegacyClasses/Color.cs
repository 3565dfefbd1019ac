using System;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class representing all the properties of the Colors db table
    /// </summary>
    [Serializable]
    public class Color
    {
        /// <summary>
        /// Serializer writes lists of this class with BinaryFormatter, which needs the
        /// [Serializable] attribute. Nullable members stay null when the column holds DBNull.
        /// </summary>
        public int ColorID { get; set; }
        public int? Hue { get; set; }
        public int? Saturation { get; set; }
        public int? Intensity { get; set; }
        public int? Amount { get; set; }
        public int Type { get; set; }
        public int ToolRegionId { get; set; }
    }
}
