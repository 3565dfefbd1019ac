using System;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class representing all the properties of the ToolRegions db table
    /// </summary>
    [Serializable]
    public class ToolRegion
    {
        public int CameraID { get; set; }
        public int? Camera { get; set; }
        public int? PixelCount { get; set; }
        public int? PocketID { get; set; }

        public string LogInfo()
        {
            return $"{nameof(CameraID)} {CameraID}; {nameof(Camera)} {Camera}; {nameof(PixelCount)} {PixelCount}; {nameof(PocketID)} {PocketID}";
        }
    }
}
