using System;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class representing all the properties of the CombinedMaintenance db table
    /// </summary>
    [Serializable]
    public class CombinedMaintenance
    {
        public int ToolId { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// DueDate and the nullable counts stay null when their column holds DBNull.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public int? Interval { get; set; }
        public int? Uses { get; set; }
        public int? Interval2 { get; set; }
    }
}
