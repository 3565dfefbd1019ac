using System.Collections.Generic;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A class holding all the data read from the legacy database
    /// </summary>
    public class LegacyData
    {
        public List<Color> ColorList { get; set; }
        public List<DrawerTrainedData> DrawerTrainedDataList { get; set; }
        public List<Pallet> PalletList { get; set; }
        public List<Pocket> PocketList { get; set; }
        public List<Tool> ToolList { get; set; }
        public List<ToolRegion> RegionList { get; set; }
        public List<CombinedMaintenance> MaintenanceList { get; set; }
        public string SerialNumber { get; set; }
    }
}
