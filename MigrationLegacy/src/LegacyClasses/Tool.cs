using System;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class representing all the properties of the Tools db table
    /// </summary>
    [Serializable]
    public class Tool
    {
        public int ToolID { get; set; }
        public string ToolName { get; set; }
        public string PartNumber { get; set; }
        public int Drawer { get; set; }
        public bool VerificationRequired { get; set; }
        public string UserDefined01 { get; set; }
        public string UserDefined02 { get; set; }
        public string DefaultPartNumber { get; set; }
        public string DefaultToolName { get; set; }
        public int? PocketID { get; set; }
        public string Tag { get; set; }
        public DateTime? ImageTimeStamp { get; set; }
        public int? ColorTag { get; set; }
    }
}
